/*
 * Fetches the signed-in mobile user's details and the client IP address the server reports, using
 * the same bearer-token GET pattern as the other business-logic classes. Unlike those, both
 * methods check for a null RestSharp response from ServiceCaller.ProcessRequest. When the response
 * is null, they log the failure and return a ServiceResponse whose status is forced to
 * Unauthorized. Failures are logged at Info level, not Error.
 */
using AlreLio.Models;
using AlreLio.Services;
using Newtonsoft.Json;
using RestSharp;
using Splat;
using System;

namespace AlreLio.BusinessLogic
{
    public class MobileUser
    {
        ServiceCaller serviceCaller;

        public MobileUser()
        {
            serviceCaller = new ServiceCaller();
        }

        /// <summary>
        /// The user name goes out under the parameter name "UserId", and the Guid goes out as
        /// "dradenoUserId".
        /// </summary>
        public ServiceResponse GetCurrentUserInfo(string dradenoUserName, Guid dradenoUserId)
        {
            // The ServiceResponse is created before the call so that even the null-response path
            // has an object to mark and return.
            ServiceResponse response = new ServiceResponse();

            var u = SessionVariables.Token;
            
            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);

            request.AddParameter("dradenoUserId", dradenoUserId);
            request.AddParameter("UserId", dradenoUserName);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/MobileUser/GetMobileUserInfo");
            // A null result from ProcessRequest is treated as an authorization failure rather than
            // dereferenced.
            if (iResponse != null)
            {
                response.ResponseStatusCode = iResponse.StatusCode;
                response.ResponseDescription = iResponse.StatusDescription;

                if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonResponse = string.Empty;
                    jsonResponse = iResponse.Content.ToString();

                    // On 200 the body is deserialized into a MobileUserResponse for the caller to
                    // read from ResponseObject.
                    MobileUserResponse temp = JsonConvert.DeserializeObject<MobileUserResponse>(jsonResponse);
                    response.ResponseObject = temp;
                }
                else
                    LogHost.Default.Info($"MU:GCUI Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }
            else
            {
                LogHost.Default.Info($"MU:GCUIAUTH Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                // Unauthorized is set after the log call, so the logged status fields still hold
                // the values from the freshly created ServiceResponse.
                response.ResponseStatusCode = System.Net.HttpStatusCode.Unauthorized;
            }
            return response;
        }

        public ServiceResponse GetClientIpAddress()
        {
            ServiceResponse response = new ServiceResponse();

            var token = SessionVariables.Token;
            
            var request = new RestSharp.RestRequest(Method.GET);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + SessionVariables.Token);          

            // No query parameters are added; only the bearer token identifies the caller.
            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "api/MobileUser/GetClientIpAddress");
            if (iResponse != null)
            {
                response.ResponseStatusCode = iResponse.StatusCode;
                response.ResponseDescription = iResponse.StatusDescription;

                if (iResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonResponse = string.Empty;
                    jsonResponse = iResponse.Content.ToString();

                    // The body is a JSON string literal, so deserializing it to string removes the
                    // surrounding quotes and escapes: a body of "abc" in quotes becomes the bare
                    // text abc.
                    jsonResponse = JsonConvert.DeserializeObject<string>(jsonResponse);
                    response.ResponseObject = jsonResponse;
                    
                }
                else
                    LogHost.Default.Info($"MU:GCIP Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
            }
            else
            {
                LogHost.Default.Info($"MU:GCIPAUTH Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                // Same fallback as GetCurrentUserInfo: no response object means Unauthorized.
                response.ResponseStatusCode = System.Net.HttpStatusCode.Unauthorized;
            }
            return response;
        }
    }
}
