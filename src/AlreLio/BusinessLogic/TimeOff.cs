/*
 * Wraps the time-off endpoints of the REST API. Each call builds a RestSharp request with a Bearer
 * token read from SessionVariables and sends it through one ServiceCaller. The three reads follow
 * one pattern: they copy the HTTP status and description into a ServiceResponse, and only on 200
 * deserialize the body as a JSON array into a typed wrapper stored in ResponseObject, so callers
 * check the status and then cast. The update instead returns an ApiV2ServiceResponse built from
 * the body. Nothing is kept between calls besides the caller and the session token.
 */
using System;
using System.Collections.Generic;
using AlreLio.Models;
using AlreLio.Models.v2;
using AlreLio.Services;
using Newtonsoft.Json;
using RestSharp;
using Splat;

namespace AlreLio.BusinessLogic
{
    /// <summary>
    /// Time-off calls. Reads parse the body only on HTTP 200; the request update answers in the
    /// v2 envelope.
    /// </summary>
    public class TimeOff
    {
        ServiceCaller serviceCaller;

        public TimeOff()
        {
            serviceCaller = new ServiceCaller();
        }

        public ServiceResponse GetBlackoutDatesByDateRange(int CompanyID, DateTime StartDate, DateTime EndDate)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            // The token is read when each request is built, so a token set in the session after
            // this object was created is still sent.
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("StartDate", StartDate);
            request.AddParameter("EndDate", EndDate);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeOff/GetBlackoutDatesByDateRange");

            // Status is copied before the check so callers see it on failure as well, when
            // ResponseObject stays null.
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // Only 200 counts as success; any other status, 204 included, leaves ResponseObject
            // null and logs instead.
            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var temp = new BlackoutDateResponse();
                // The body must be a JSON array of blackout dates; it becomes the BlackoutDates
                // list of the wrapper that callers cast ResponseObject to.
                temp.BlackoutDates = JsonConvert.DeserializeObject<List<BlackoutDate>>(iResponse.Content);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TO:GBDBDR error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        public ServiceResponse GetTimeOffSummary(int PersonID, int Year)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("Year", Year);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeOff/GetTimeOffSummary");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var temp = new TimeOffSummaryResponse();
                // TimeOffSummary casts ResponseObject to TimeOffSummaryResponse, so the wrapper
                // type made here must match that cast.
                temp.TimeOffSummaries = JsonConvert.DeserializeObject<List<TimeOffSummary>>(iResponse.Content);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TO:GTOS error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        public ServiceResponse GetTimeOffRequests(int PersonID, int Year)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("Year", Year);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/TimeOff/GetTimeOffRequests");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var temp = new TimeOffRequestResponse();
                // TimeOffSummary pattern-matches ResponseObject as TimeOffRequestResponse; any
                // other wrapper type would send it to its error branch.
                temp.TimeOffRequests = JsonConvert.DeserializeObject<List<TimeOffRequest>>(iResponse.Content);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"TO:GTOR error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Sends the requests as one JSON array. The answer is the v2 envelope; a body without one
        /// gives an envelope made from the HTTP status.
        /// </summary>
        public ApiV2ServiceResponse UpdateTimeOffRequestV2(List<TimeOffRequest> requests)
        {
            var request = new RestSharp.RestRequest(Method.POST);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            // RequestFormat is set before AddBody so the list is serialized as JSON rather than
            // XML.
            request.RequestFormat = DataFormat.Json;
            request.AddBody(requests);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/v2/TimeOff/UpdateTimeOffRequest");

            // When FromJson gives null, the envelope is made from the transport instead: a 500
            // reply with no envelope, for example, yields HttpStatusCode 500 and Message set to
            // the status description, with TimeOffErrorCode left unset.
            ApiV2ServiceResponse response = ApiV2ServiceResponse.FromJson(iResponse.Content)
                ?? new ApiV2ServiceResponse { HttpStatusCode = (long)iResponse.StatusCode, Message = iResponse.StatusDescription };

            // Logged at Info level whatever the outcome; the status and error code in the line
            // tell success from failure.
            LogHost.Default.Info($"TO:UTORV2 {response.HttpStatusCode}|{response.TimeOffErrorCode} : {response.Message}");

            return response;
        }
    }
}
