/*
 * Signs a user in and restores the sign-in at startup. Login posts an OAuth password grant with
 * the client id and secret from the shipped configuration, stores the access token in
 * SessionVariables, then loads the user's profile. Only when that also succeeds does it set the
 * session user and save the credentials. ValidateStoredCredentials replays Login with the saved
 * credentials and sets IsUserLoggedIn from the result.
 */
using System;
using AlreLio.BusinessLogic;
using AlreLio.Interfaces;
using AlreLio.Models;
using Newtonsoft.Json;
using RestSharp;
using Splat;
using Xamarin.Forms;

namespace AlreLio.Services
{
    /// <summary>
    /// Signs the user in with the OAuth password grant, loads the user's info into the session and
    /// keeps the credentials for the next start.
    /// </summary>
    public class LoginService
    {
        ServiceCaller serviceCaller;

        public LoginService()
        {
            serviceCaller = new ServiceCaller();
        }

        /// <summary>
        /// On a refused grant, Error and ErrorDescription carry the token answer's error and
        /// error_description.
        /// </summary>
        public ServiceResponse Login(string userName, string password)
        {
            ServiceResponse response = new ServiceResponse();
            ConnectionInfo connection = DependencyService.Get<IConfigurationService>().GetConfiguration().ConnectionDetails;

            var request = new RestSharp.RestRequest(Method.POST);

            request.AddHeader("Accept", "application/json");
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", userName);
            request.AddParameter("password", password);
            request.AddParameter("client_id", connection.ClientId);
            request.AddParameter("client_secret", connection.ClientSecret);

            IRestResponse iResponse = serviceCaller.ProcessRequest(request, "token");

            response.ResponseStatusCode = iResponse.StatusCode;
            response.ResponseDescription = iResponse.StatusDescription;

            TokenResponse token = null;
            // Completed means a reply arrived, error statuses included; a network failure leaves
            // token null, so the error fields below stay null too.
            if (iResponse.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrWhiteSpace(iResponse.Content))
                token = JsonConvert.DeserializeObject<TokenResponse>(iResponse.Content);

            if (iResponse.StatusCode != System.Net.HttpStatusCode.OK || token == null)
            {
                // A refused grant, for example a 400 with error "invalid_grant", copies those
                // fields for the caller to show.
                response.Error = token?.Error;
                response.ErrorDescription = token?.ErrorDescription;
                LogHost.Default.Error($"LS:L Error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                return response;
            }

            // Stored before the user-info call; later requests, such as those in TimeOff, put this
            // token in their Bearer header.
            SessionVariables.Token = token.AcessToken;

            // The token call's response is replaced here, so on this path the caller gets the
            // user-info result.
            response = new MobileUser().GetCurrentUserInfo(token.UserName, token.DradenoUserId);
            if (response.ResponseStatusCode == System.Net.HttpStatusCode.OK && response.ResponseObject != null)
            {
                SessionVariables.MobileUser = (MobileUserResponse)response.ResponseObject;
                // Credentials are saved only after the profile loads, so a failed profile call
                // stores nothing new while the token stays set.
                DependencyService.Get<ICredentials>().SaveCredentials(userName, password);
                LogHost.Default.Info($"LS:L {userName} signed in");
            }

            return response;
        }

        /// <summary>
        /// Signs in with the stored credentials, if any, and marks the session as logged in when
        /// that succeeds.
        /// </summary>
        public void ValidateStoredCredentials()
        {
            ICredentials credentials = DependencyService.Get<ICredentials>();
            // With nothing stored, IsUserLoggedIn is left as it was.
            if (credentials == null || string.IsNullOrWhiteSpace(credentials.UserName) || string.IsNullOrWhiteSpace(credentials.Password))
                return;

            LogHost.Default.Info($"LS:VSC {credentials.UserName}");
            ServiceResponse response = Login(credentials.UserName, credentials.Password);
            // Logged in only when Login reached the profile step with a 200 and a user is set.
            SessionVariables.IsUserLoggedIn = response.ResponseStatusCode == System.Net.HttpStatusCode.OK && SessionVariables.MobileUser != null;
        }
    }
}
