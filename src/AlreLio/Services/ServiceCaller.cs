using System.Net;
using AlreLio.Interfaces;
using RestSharp;
using Splat;
using Xamarin.Forms;

namespace AlreLio.Services
{
    /// <summary>
    /// Sends the business logic's requests to the API chosen in the app settings. A request that
    /// reaches no server comes back as 408 RequestTimeout, and a host name that does not resolve as
    /// 406 with the description "NameResolutionFailure".
    /// </summary>
    public class ServiceCaller
    {
        public IRestResponse ProcessRequest(IRestRequest request, string resource)
        {
            IAppSettings appSettings = DependencyService.Get<IAppSettings>();
            var client = new RestClient(appSettings.BaseApiUrl);
            request.Resource = resource;

            IRestResponse response = client.Execute(request);

            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                LogHost.Default.Error($"SC:PR {resource} {response.ResponseStatus}: {response.ErrorMessage}");
                if (response.ErrorException is WebException webException && webException.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    response.StatusCode = HttpStatusCode.NotAcceptable;
                    response.StatusDescription = "NameResolutionFailure";
                }
                else
                {
                    response.StatusCode = HttpStatusCode.RequestTimeout;
                    response.StatusDescription = response.ErrorMessage;
                }
            }

            return response;
        }
    }
}
