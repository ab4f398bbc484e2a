/*
 * Fetches lookup lists from the server for dropdown-style choices such as cost centers, pay
 * schedules, year options, time-off types, positions and departments. Each public method follows
 * the same path: it builds a new GET RestRequest with a JSON Accept header and a bearer token from
 * SessionVariables.Token, and adds its arguments as named parameters. It then sends the request
 * through the instance's ServiceCaller to a route under api/Lookups and copies the HTTP status
 * into a new ServiceResponse. On HTTP 200 the body is deserialized into a DropdownDataResponse
 * placed in ResponseObject; any other status is written to the error log instead. The methods
 * share only the ServiceCaller, so they can be called in any order.
 */
using Newtonsoft.Json;
using AlreLio.Models;
using AlreLio.Services;
using RestSharp;
using Splat;
using System;

namespace AlreLio.BusinessLogic
{
    /// <summary>
    /// Holds no per-call state: every method creates its own request and ServiceResponse, so
    /// repeated or interleaved lookups on one instance do not affect each other.
    /// </summary>
    public class Lookups
    {
        /// <summary>
        /// Created once in the constructor and reused by every method; it is never reassigned
        /// afterwards.
        /// </summary>
        ServiceCaller serviceCaller;

        public Lookups()
        {
            serviceCaller = new ServiceCaller();
        }

        /// <summary>
        /// Sends the same three values as GetCostCenterByLevelAssigned plus CostCenterParentId, and
        /// returns whatever list the server builds for that combination.
        /// </summary>
        public ServiceResponse GetCostCenterByLevelAndParentAssigned(int CompanyID, int CostCenterLevel, int PersonID, int CostCenterParentID)
        {
            ServiceResponse response = new ServiceResponse();

            // A fresh request on each call, so headers and parameters from an earlier lookup never
            // carry over.
            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            // The token is read when the method runs, not when the object is built, so a token
            // replaced in SessionVariables is used from the next call on.
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);

            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("CostCenterLevel", CostCenterLevel);
            // Parameter names go out exactly as written: the cost-center routes send PersonId,
            // while GetPaySchedules and GetTimeOffTypes send PersonID.
            request.AddParameter("PersonId", PersonID);
            request.AddParameter("CostCenterParentId", CostCenterParentID);

            // ProcessRequest sends the request to this route relative to the ServiceCaller's base,
            // and every later step reads the RestSharp response it returns.
            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetCostCenterByLevelAndParentAssigned");

            // Status code and description are copied whatever the outcome, so a caller can test
            // ResponseStatusCode even when ResponseObject was never set.
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            // Only exactly 200 counts as success: a 204 or any other 2xx code also takes the
            // logging branch and leaves ResponseObject unset.
            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                // The body must be a single JSON object shaped like DropdownDataResponse; a
                // literal JSON null body gives a null ResponseObject even though the status was
                // 200.
                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);                
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GCCBLPA Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            // Returned on both paths; the caller tells success from failure by ResponseStatusCode,
            // not by an exception.
            return response;

        }
        /// <summary>
        /// Same request as GetCostCenterByLevelAndParentAssigned without the parent id, sent to its
        /// own route.
        /// </summary>
        public ServiceResponse GetCostCenterByLevelAssigned(int CompanyID, int CostCenterLevel, int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);

            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("CostCenterLevel", CostCenterLevel);
            request.AddParameter("PersonId", PersonID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetCostCenterByLevelAssigned");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GCCBLA Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;

        }
        /// <summary>
        /// Sends only the company id, so the list does not depend on the person making the call.
        /// </summary>
        public ServiceResponse GetAllCostCentersByCompany(int CompanyID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);

            request.AddParameter("CompanyID", CompanyID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetAllCostCentersByCompany");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GACCBC Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;

        }
        /// <summary>
        /// Sends both company and person ids, with the person parameter spelled PersonID.
        /// </summary>
        public ServiceResponse GetPaySchedules(int CompanyID, int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("PersonID", PersonID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetPaySchedules");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GPS Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Takes only a company id; the years come back in the same DropdownDataResponse shape as
        /// the other lookups.
        /// </summary>
        public ServiceResponse GetYearOptions(int CompanyID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);

            request.AddParameter("CompanyID", CompanyID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetYearOptions");
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GYO Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// The only lookup keyed by person alone, with no company id sent.
        /// </summary>
        public ServiceResponse GetTimeOffTransactionYears(int PersonID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("PersonID", PersonID);            

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetTimeOffTransactionYears");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GTOTY Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// The flag is sent as a query value that RestSharp turns into text, so the server sees it
        /// as a string, not as a JSON boolean.
        /// </summary>
        public ServiceResponse GetTimeOffTypes(int CompanyID, int PersonID, Boolean IncludeOnlyActive)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);
            request.AddParameter("PersonID", PersonID);
            request.AddParameter("IncludeOnlyActive", IncludeOnlyActive);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetTimeOffTypes");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GTOT Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Sends no company or person id at all; the only input is the ManagerView flag.
        /// </summary>
        public ServiceResponse GetTimeOffTransactionTypes(bool ManagerView)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("ManagerView", ManagerView);
            

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetTimeOffTransactionTypes");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GTOTT Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Same single-parameter pattern as GetAllCostCentersByCompany, pointed at the positions
        /// route.
        /// </summary>
        public ServiceResponse GetAllCompanyPositions(int CompanyID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetAllCompanyPositions");
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);

                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GACP Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            return response;
        }

        /// <summary>
        /// Last lookup in the class; it follows the same shared pattern, with GCD as its log tag.
        /// </summary>
        public ServiceResponse GetCompanyDepartments(int CompanyID)
        {
            ServiceResponse response = new ServiceResponse();

            var request = new RestSharp.RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("CompanyID", CompanyID);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/Lookups/GetCompanyDepartments");
            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string jsonResponse = string.Empty;
                jsonResponse = iResponse.Content.ToString();

                DropdownDataResponse temp = JsonConvert.DeserializeObject<DropdownDataResponse>(jsonResponse);
                response.ResponseObject = temp;
            }
            else
                LogHost.Default.Error($"LKUP:GCD Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");

            // As in every method here, a non-200 result returns a ServiceResponse carrying only
            // the status fields.
            return response;
        }
    }
}
