using System.Net;

namespace AlreLio.Models
{
    /// <summary>
    /// Outcome of one API call: the HTTP status and description, the parsed body on success, and
    /// the error the service gave, if any.
    /// </summary>
    public class ServiceResponse
    {
        public HttpStatusCode ResponseStatusCode { get; set; }

        public string ResponseDescription { get; set; }

        public object ResponseObject { get; set; }

        public string Error { get; set; }

        public string ErrorDescription { get; set; }
    }
}
