using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using RestSharp;

using AlreLio.Models;
using AlreLio.Services;
using Splat;

namespace AlreLio.BusinessLogic {
	/// <summary>
	/// Calls the Employee API endpoints. Each call blocks, adds the session bearer token, and sets
	/// ResponseObject only on 200 OK.
	/// </summary>
	public class Employee {
		//Service object for making calls to the API.
		ServiceCaller serviceCaller;

		//Constructor.
		public Employee()
		{
			//Initialize the ServiceCaller.
			serviceCaller = new ServiceCaller();
		}

        /// <summary>
        /// Methode to retrieve the employee's paystubs by date.
        /// </summary>
        /// <returns>The PayStubsByDate.</returns>
        /// <param name="personID">Person identifier.</param>
        /// <param name="startDate">Start date.</param>
        public ServiceResponse GetPayStubsByDate(int personID, DateTime startDate)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            // The headers and token are set the same way as in the other calls.
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("personID", personID);
            // startDate is formatted with the device culture when it is added as a query value.
            request.AddParameter("startDate", startDate);
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Employee/GetPayStubsByDate");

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

                // Pay stubs are read from a JSON array. An empty array gives an empty list, not
                // null.
                var responseObject = new PayStubResponse
                {
                    //Parse and set the pay stubs in the response.
                    PayStubs = JsonConvert.DeserializeObject<List<PayStub>>(results),
                };

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                // Only the status fields are populated here.
                Splat.LogHost.Default.Error($"EMP:GPSBD Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }

        /// <summary>
        /// Method to retrieve the employee's paystubs report(s).
        /// </summary>
        /// <returns>The pay stub report.</returns>
        /// <param name="personID">Person identifier.</param>
        /// <param name="companyID">Company identifier.</param>
        /// <param name="periodStartDate">Period start date.</param>
        /// <param name="periodEndDate">Period end date.</param>
        /// <param name="indicator">Indicator.</param>
        /// <param name="checkNumber">Check number.</param>
        /// <param name="payDate">Pay date.</param>
        /// <param name="dataStub">If set to <c>true</c> data stub.</param>
        public ServiceResponse GetPayStubReport(int personID, int companyID, DateTime periodStartDate, DateTime periodEndDate, string indicator, string checkNumber, DateTime payDate, bool dataStub)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("personID", personID);
            request.AddParameter("companyID", companyID);
            request.AddParameter("periodStartDate", periodStartDate);
            request.AddParameter("periodEndDate", periodEndDate);
            // A null indicator or checkNumber is still passed to RestSharp. How it is sent depends
            // on RestSharp, and the API decides what it means.
            request.AddParameter("indicator", indicator);
            request.AddParameter("checkNumber", checkNumber);
            request.AddParameter("payDate", payDate);
            request.AddParameter("dataStub", dataStub);
            // The endpoint returns the report as a base64 JSON string.
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Employee/GetPayStubReport");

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

                // The byte[] is decoded from base64. A non-string body throws.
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
                Splat.LogHost.Default.Error($"EMP:GPSR Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }

        /// <summary>
        /// Method to retrieve a list of employees based on search text on first name and last name.
        /// </summary>
        /// <returns>The employee directory search.</returns>
        /// <param name="companyID">Company identifier.</param>
        /// <param name="firstname">Firstname.</param>
        /// <param name="lastname">Lastname.</param>
        /// <param name="departmentID">Department identifier.</param>
        /// <param name="positionID">Position identifier.</param>
        public ServiceResponse GetEmployeeDirectorySearch(int companyID ,string firstname, string lastname, int departmentID, int positionID)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("companyID", companyID);
            // The search text for first and last name is passed through unchanged. Empty strings
            // are sent as empty values.
            request.AddParameter("firstname", firstname);
            request.AddParameter("lastname", lastname);
            request.AddParameter("departmentID", departmentID);
            request.AddParameter("positionID", positionID);
            // The directory search blocks until the API answers.
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Employee/GetEmployeeDirectorySearch");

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

                // Listings are read from a JSON array of EmployeeDirectoryInfo.
                var responseObject = new EmployeeDirectoryInfoResponse
                {
                    //Parse and set the directory listings in the response.
                    EmployeeDirectoryListings = JsonConvert.DeserializeObject<List<EmployeeDirectoryInfo>>(results),
                };

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                Splat.LogHost.Default.Error($"EMP:GEDS Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }

        /// <summary>
        /// Method to retrieve the employee profile.
        /// </summary>
        /// <returns>The employee profile.</returns>
        /// <param name="personID">Person identifier.</param>
        public ServiceResponse GetEmployeeProfile(int personID)
        {
            //Create the service response
            var response = new ServiceResponse();

            //Create the Request to the API.
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);
            request.AddParameter("personID", personID);
            IRestResponse serviceResponse = serviceCaller.ProcessRequest(request, "api/Employee/GetEmployeeProfile");

            //Set the response status code from API.
            response.ResponseStatusCode = serviceResponse.StatusCode;

            //Set the response description from the API.
            response.ResponseDescription = serviceResponse.StatusDescription;

            //Check for a successful response.
            if (serviceResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Unlike the other calls, the whole body is deserialized directly into
                // EmployeeProfileResponse, so the API must return an object and not an array.
                var responseObject = JsonConvert.DeserializeObject<EmployeeProfileResponse>(serviceResponse.Content);

                //Set the response object.
                response.ResponseObject = responseObject;
            }
            else
            {
                // The failure status is logged, and ResponseObject stays unset.
                Splat.LogHost.Default.Error($"EMP:GEP Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }

            return response;
        }
	}
}
