using System;
using System.Linq;

using Newtonsoft.Json;

namespace AlreLio.Models
{
    /// <summary>
    /// Data for one time-off request as sent by the API. Every property except the read-only
    /// RequestedDate and TempID is bound to a JSON key of the same name.
    /// </summary>
    public class TimeOffRequest
    {
        /// <summary> Gets or Sets FullName </summary>
        [JsonProperty("FullName")]
        public string FullName { get; set; }
        /// <summary> Gets or Sets PTORequestID </summary>
        [JsonProperty("PTORequestID")]
        public int PTORequestID { get; set; }
        /// <summary> Gets or Sets PersonID </summary>
        [JsonProperty("PersonID")]
        public int PersonID { get; set; }
        /// <summary> Gets or Sets CompanyID </summary>
        [JsonProperty("CompanyID")]
        public int CompanyID { get; set; }
        /// <summary> Gets or Sets RequestDate </summary>
        [JsonProperty("RequestDate")]
        public DateTime RequestDate { get; set; }
        /// <summary> Gets or Sets PTOTypeID </summary>
        [JsonProperty("PTOTypeID")]
        public int PTOTypeID { get; set; }
        /// <summary> Gets or Sets Units </summary>
        [JsonProperty("Units")]
        public float Units { get; set; }
        /// <summary> Gets or Sets Comment </summary>
        [JsonProperty("Comment")]
        public string Comment { get; set; }
        /// <summary> Gets or Sets PTOType </summary>
        [JsonProperty("PTOType")]
        public string PTOType { get; set; }
        /// <summary> Gets or Sets PTORequestStatus </summary>
        [JsonProperty("PTORequestStatus")]
        public string PTORequestStatus { get; set; }
        /// <summary> Gets or Sets DateRequested </summary>
        [JsonProperty("DateRequested")]
        public DateTime DateRequested { get; set; }
        //Readonly formatted date from the request date
        public string RequestedDate { get { return RequestDate.ToShortDateString(); } }
        /// <summary> Gets or Sets ModifiedByID </summary>
        [JsonProperty("ModifiedByID")]
        public int ModifiedByID { get; set; }
        /// <summary> Gets or Sets ModifiedBy </summary>
        [JsonProperty("ModifiedBy")]
        public string ModifiedBy { get; set; }
        /// <summary> Gets or Sets Balance </summary>
        [JsonProperty("Balance")]
        public float Balance { get; set; }

        /// <summary>
        /// TempID has no JsonProperty attribute, but Newtonsoft.Json still maps public properties
        /// by name. A "TempID" key in the payload would fill it, and serializing writes it out.
        /// </summary>
        public string TempID { get; set; }

    }
}
