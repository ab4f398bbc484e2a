using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using RestSharp;

using AlreLio.Models;
using AlreLio.Services;
using Splat;

namespace AlreLio.BusinessLogic
{
    /// <summary>
    /// Calls the Benefits API endpoints. Every method returns a ServiceResponse whose
    /// ResponseObject is set only when the status is 200 OK; otherwise it stays unset and only the
    /// status code and description are filled in.
    /// </summary>
    public class Benefits
    {
        //Service object for making calls to the API.
        ServiceCaller serviceCaller;

        //Constructor.
        public Benefits()
        {
            //Initialize the ServiceCaller.
            serviceCaller = new ServiceCaller();
        }

        /// <summary>
        /// Method to retrieve the benefit coverages range information for data display.
        /// </summary>
        /// <returns>The coverages ranges.</returns>
        /// <param name="personID">Person identifier.</param>
        /// <param name="activeOnly">If set to <c>true</c> active only.</param>
        public ServiceResponse GetCoveragesRanges(int personID, bool activeOnly)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            // The bearer token is read from SessionVariables when the request is built, so the
            // session must already hold a token. An empty or expired token reaches the API as is.
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            // For a GET request, RestSharp sends these parameters as query-string values.
            request.AddParameter("personID", personID);
            request.AddParameter("activeOnly", activeOnly);
            // This call is synchronous and blocks the calling thread until the API answers.
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Benefits/GetCoveragesRanges");

            //Set the response status code from API.
            response.ResponseStatusCode = serviceResponse.StatusCode;

            //Set the response description from the API.
            response.ResponseDescription = serviceResponse.StatusDescription;

            //Check for a successful response.
            if (serviceResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                //Create variable to hold rerturned information.
                string results = string.Empty;

                //Parse response content temppre
                results = serviceResponse.Content.ToString();

                // The body is read as a JSON array of BenefitStatement. A JSON null gives a null
                // list, and a malformed body throws out of this method.
                var responseObject = new BenefitStatementResponse
                {
                    //Parse and set benefit statements
                    BenefitStatements = JsonConvert.DeserializeObject<List<BenefitStatement>>(results),
                };

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                // Error and ErrorDescription are never set in this method, so only the status
                // fields carry information in this log line.
                Splat.LogHost.Default.Error($"BEN:GCR Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }

        /// <summary>
        /// Method to retrieve the employee's coverages based on the package object for a specific company.
        /// </summary>
        /// <returns>The total benfits statement report.</returns>
        /// <param name="personID">Person identifier.</param>
        /// <param name="companyID">Company identifier.</param>
        /// <param name="packageID">Package identifier.</param>
        /// <param name="effectiveDate">Enroll date.</param>
        /// <param name="expirationDate">Expire date.</param>
        public async Task<ServiceResponse> GetTotalBenfitsStatementReport(int personID, int companyID, int packageID, DateTime effectiveDate,  DateTime expirationDate)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("personID", personID);
            request.AddParameter("companyID", companyID);
            request.AddParameter("packageID", packageID);
            // DateTime parameters are sent in their default string form, which follows the device
            // culture.
            request.AddParameter("effectiveDate", effectiveDate);
            request.AddParameter("expirationDate", expirationDate);
            // This method is async but has no await. The request runs synchronously, and the Task
            // has already completed by the time it is returned.
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Benefits/GetTotalBenfitsStatementReport");

            //Set the response status code from API.
            response.ResponseStatusCode = serviceResponse.StatusCode;

            //Set the response description from the API.
            response.ResponseDescription = serviceResponse.StatusDescription;

            //Check for a successful response.
            if (serviceResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                //Create variable to hold rerturned information.
                string results = string.Empty;

                //Parse response content temppre
                results = serviceResponse.Content;

                // The body must be a JSON string. Newtonsoft.Json decodes a base64 string into
                // byte[], so a body that is not a string throws.
                var responseObject = new ReportResponse
                {
                    //Pareses the response content into a byte[]
                    ReportData = JsonConvert.DeserializeObject<byte[]>(results),
                };

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                // The tag identifies this endpoint in the log.
                Splat.LogHost.Default.Error($"BEN:GTBSR Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }

        /// <summary>
        /// Method to retrieve the employee's benefit statement report for a specific benefit coverage.
        /// </summary>
        /// <returns>the Benfits report statement.</returns>
        /// <param name="personID">Person identifier.</param>
        /// <param name="companyID">Company identifier.</param>
        /// <param name="packageID">Package identifier.</param>
        /// <param name="effectiveDate">Enroll date.</param>
        /// <param name="expirationDate">Expire date.</param>
        public ServiceResponse GetBenfitsStatementReport(int personID, int companyID, int packageID, DateTime effectiveDate, DateTime expirationDate, int defaultBenefitStatement )
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("personID", personID);
            request.AddParameter("companyID", companyID);
            request.AddParameter("packageID", packageID);
            request.AddParameter("effectiveDate", effectiveDate);
            request.AddParameter("expirationDate", expirationDate);
            // defaultBenefitStatement goes to the API as an integer query value, unchanged.
            request.AddParameter("defaultBenefitStatement", defaultBenefitStatement);
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Benefits/GetBenfitsStatementReport");

            //Set the response status code from API.
            response.ResponseStatusCode = serviceResponse.StatusCode;

            //Set the response description from the API.
            response.ResponseDescription = serviceResponse.StatusDescription;

            //Check for a successful response.
            if (serviceResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                //Create variable to hold rerturned information.
                string results = string.Empty;

                //Parse response content temppre
                results = serviceResponse.Content;

                // The report bytes are decoded from the base64 JSON string in the body.
                var responseObject = new ReportResponse
                {
                    //Pareses the response content into a byte[]
                    ReportData = JsonConvert.DeserializeObject<byte[]>(results),
                };

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                // The status code and description come from the HTTP response.
                Splat.LogHost.Default.Error($"BEN:GBSR Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }
    }
}
