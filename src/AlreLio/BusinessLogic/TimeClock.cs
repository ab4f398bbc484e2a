/*
 * Sends time-clock actions and queries to the server's api/TimeClock routes: reading attendance
 * info, hours and comments, clocking out, recording punches, fetching timecards, editing or
 * deleting comments and submitting timesheets. Every method builds a new RestRequest with a bearer
 * token from SessionVariables.Token, sends it through the instance's ServiceCaller and copies the
 * HTTP status into a new ServiceResponse. Query methods deserialize the body only on HTTP 200,
 * sometimes wrapping a JSON array in a response object. Action methods read no body and log the
 * status at Info on every call. UpdateTimeClock and GetTimecards send a JSON body by POST, while
 * the rest send query parameters by GET.
 */
using AlreLio.Models;
using AlreLio.Services;
using Newtonsoft.Json;
using RestSharp;
using Splat;
using System;
using System.Collections.Generic;

namespace AlreLio.BusinessLogic
{
    public class TimeClock
    {
        /// <summary>
        /// Shared by every method for the lifetime of the TimeClock instance.
        /// </summary>
        ServiceCaller serviceCaller;

        public TimeClock()
        {
            serviceCaller = new ServiceCaller();
        }

        /// <summary>
        /// On 200 the whole body is one JSON object deserialized straight into
        /// TimeAndAttendanceInfoResponse.
        /// </summary>
        public ServiceResponse GetTimeAndAttendanceInfo(int CompanyID, int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("PersonID", PersonID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/GetTimeAndAttendanceInfo");

            // Copied before any branching so the caller always gets the server's status.
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                TimeAndAttendanceInfoResponse temp = JsonConvert.DeserializeObject<TimeAndAttendanceInfoResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TC:GTATI error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;

        }

        /// <summary>
        /// Sends only the person id; the clock-out time is not sent by this method.
        /// </summary>
        public ServiceResponse ClockOut(int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/ClockOut");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // Logs at Info on every call, success or failure, with no body parsed; the caller must
            // check ResponseStatusCode to know whether the clock-out took effect.
            LogHost.Default.Info($"TC:CO error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Packs all punch details into one JSON body; the five cost center ids and the project
        /// values are passed through unchanged.
        /// </summary>
        public ServiceResponse UpdateTimeClock(int CompanyID, int PersonID, DateTime ClockIn, int ProjectCodeID, int ModifiedByID, string EntryNote, int CostCenter1ID, int CostCenter2ID, int CostCenter3ID, int CostCenter4ID, int CostCenter5ID, int ProjectType)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.POST);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            // Makes RestSharp serialize the body added below as JSON.
            request.RequestFormat = DataFormat.Json;

            var tempBody = new PunchRequest();
            tempBody.CompanyID = CompanyID;
            tempBody.PersonID = PersonID;
            tempBody.ClockIn = ClockIn;
            // Always true here, whatever ClockIn holds, so the server is told to use its own clock
            // for the punch.
            tempBody.UseServerTime = true;
            tempBody.ProjectCodeID = ProjectCodeID;
            tempBody.ModifiedByID = ModifiedByID;
            tempBody.EntryNote = EntryNote;
            tempBody.CostCenter1ID = CostCenter1ID;
            tempBody.CostCenter2ID = CostCenter2ID;
            tempBody.CostCenter3ID = CostCenter3ID;
            tempBody.CostCenter4ID = CostCenter4ID;
            tempBody.CostCenter5ID = CostCenter5ID;
            tempBody.ProjectType = ProjectType;
            // AddBody serializes tempBody using the JSON format set above; the values are copied
            // into the body only at this point.
            request.AddBody(tempBody);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/UpdateTimeClock");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            LogHost.Default.Info($"TC:UTC error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Sends the filter as a POST body, not as query parameters, so the seven values travel as
        /// one TimecardRequest object.
        /// </summary>
        public ServiceResponse GetTimecards(int CompanyID, int PersonID, DateTime StartDate, DateTime EndDate, int PTOManagerID, int Year, int PayScheduleMasterID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.POST);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.RequestFormat = DataFormat.Json;


            var TempBody = new TimecardRequest();
            TempBody.CompanyID = CompanyID;
            TempBody.PersonID = PersonID;
            TempBody.StartDate = StartDate;
            TempBody.EndDate = EndDate;
            TempBody.PTOManagerID = PTOManagerID;
            TempBody.Year = Year;
            TempBody.PayScheduleMasterID = PayScheduleMasterID;
            // After this the request carries the JSON body; no query parameters are added.
            request.AddBody(TempBody);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/GetTimecards");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                // The server returns a bare JSON array, so it is deserialized to List<TimeCard>
                // and wrapped to give callers one object type.
                var temp = new TimeCardResponse
                {
                    Timecards = JsonConvert.DeserializeObject<List<TimeCard>>(jsonResponse)
                };
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TC:GTC error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;

        }

        /// <summary>
        /// Dates go as query parameters, converted to text by RestSharp, not as a JSON body.
        /// </summary>
        public ServiceResponse GetHoursByPerson(int PersonID, DateTime StartDate, DateTime EndDate)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);
            // StartDate and EndDate are sent as given; any time-of-day part is kept in the text
            // RestSharp produces.
            request.AddParameter("StartDate", StartDate);
            request.AddParameter("EndDate", EndDate);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/GetHoursByPerson");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                var temp = new TimecardClockDetailResponse();
                // Like GetTimecards, the body is a JSON array wrapped in a response object.
                temp.TimecardClockDetails = JsonConvert.DeserializeObject<List<TimecardClockDetail>>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TC:GHBP error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        public ServiceResponse GetCommentsByPerson(int PersonID, DateTime StartDate, DateTime EndDate)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("StartDate", StartDate);
            request.AddParameter("EndDate", EndDate);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/GetCommentsByPerson");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                var temp = new TimecardCommentResponse();
                // Same array-wrapping pattern, here into TimecardCommentResponse.
                temp.TimecardComments = JsonConvert.DeserializeObject<List<TimecardComment>>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TC:GCBP error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Returns a single TimecardComment rather than a list.
        /// </summary>
        public ServiceResponse GetTimeClockCommentByID(int TimeClockCommentID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("TimeClockCommentID", TimeClockCommentID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/GetTimeClockCommentByID");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();
                TimecardComment temp = new TimecardComment();
                // The result replaces the object created just above, so a JSON null body leaves
                // ResponseObject null.
                temp = JsonConvert.DeserializeObject<TimecardComment>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TC:GTCCBID error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Sends every field of the edited comment, including its free text, as query parameters on
        /// a GET request.
        /// </summary>
        public ServiceResponse UpdateTimeClockComment(int TimeClockCommentID, int PersonID, string Comment, DateTime CreatedDate, int ModifiedByID)
        {
            ServiceResponse response = new ServiceResponse();

            // GET even though this changes data; the server route must accept GET for the update
            // to reach it.
            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("TimeClockCommentID", TimeClockCommentID);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("Comment", Comment);
            request.AddParameter("CreatedDate", CreatedDate);
            request.AddParameter("ModifiedByID", ModifiedByID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/UpdateTimeClockComment");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // Logs on every call at Info; no body is read, so success is known only from the
            // status code.
            LogHost.Default.Info($"TC:UTC Info {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Identifies the comment by id and person; no body is read back.
        /// </summary>
        public ServiceResponse DeleteTimeClockComment(int TimeClockCommentID, int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("TimeClockCommentID", TimeClockCommentID);
            request.AddParameter("PersonID", PersonID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/DeleteTimeClockComment");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // Uses the TC:UTC tag also used by UpdateTimeClock and UpdateTimeClockComment, so the
            // tag alone does not tell these calls apart in the log.
            LogHost.Default.Info($"TC:UTC Info {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Sends the pay period, entry source and both submitter and approver ids as query
        /// parameters.
        /// </summary>
        public ServiceResponse SubmitTimesheet(int PersonID, DateTime PayPeriodStartDate, DateTime PayPeriodEndDate, string EntrySource, int SubmittedByID, int ApprovedByID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("PayPeriodStartDate", PayPeriodStartDate);
            request.AddParameter("PayPeriodEndDate", PayPeriodEndDate);
            // EntrySource is free text; a null value is handed to RestSharp unchanged.
            request.AddParameter("EntrySource", EntrySource);
            request.AddParameter("SubmittedByID", SubmittedByID);
            request.AddParameter("ApprovedByID", ApprovedByID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeClock/SubmitTimesheet");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // As with the other actions, the outcome is reported only through ResponseStatusCode
            // and this Info log line.
            LogHost.Default.Info($"TC:ST Info {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }



    }
}
