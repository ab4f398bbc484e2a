using Newtonsoft.Json;

namespace AlreLio.Models
{
    /// <summary>
    /// Balance figures for one PTO type. All amounts are float, so a fractional value such as 7.5
    /// units survives. The class does not check how Remaining relates to the other figures; it
    /// holds whatever the API returns.
    /// </summary>
    public class TimeOffSummary
    {
        /// <summary> Gets or Sets PTOType </summary>
        [JsonProperty("PTOType")]
        public string PTOType { get; set; }
        /// <summary> Gets or Sets CarriedForward </summary>
        [JsonProperty("CarriedForward")]
        public float CarriedForward { get; set; }
        /// <summary> Gets or Sets Accrued </summary>
        [JsonProperty("Accrued")]
        public float Accrued { get; set; }
        /// <summary> Gets or Sets Planned </summary>
        [JsonProperty("Planned")]
        public float Planned { get; set; }
        /// <summary> Gets or Sets Granted </summary>
        [JsonProperty("Granted")]
        public float Granted { get; set; }
        /// <summary> Gets or Sets Taken </summary>
        [JsonProperty("Taken")]
        public float Taken { get; set; }
        /// <summary> Gets or Sets Remaining </summary>
        [JsonProperty("Remaining")]
        public float Remaining { get; set; }
        /// <summary> Gets or Sets DependentPTOType </summary>
        [JsonProperty("DependentPTOType")]
        public string DependentPTOType { get; set; }
        /// <summary>
        /// A parameterless constructor lets Newtonsoft.Json build the object before it sets the
        /// properties.
        /// </summary>
        public TimeOffSummary() { }
    }
}
