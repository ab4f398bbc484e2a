/*
 * JSON model for a version-2 API reply: a status code, a time-off error code, a message and
 * per-type errors with dates. Both reading and writing go through one shared settings object, so
 * each direction follows the same date and metadata rules.
 */
namespace AlreLio.Models.v2
{
    using  Newtonsoft.Json;

    public class ApiV2ServiceResponse
    {
        [JsonProperty("httpStatusCode")]
        public long HttpStatusCode { get; set; }

        [JsonProperty("timeOffErrorCode")]
        public long TimeOffErrorCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errors")]
        public Error[] Errors { get; set; }

        public static ApiV2ServiceResponse FromJson(string json) => JsonConvert.DeserializeObject<ApiV2ServiceResponse>(json, Converter.Settings);
    }

    public class Error
    {
        [JsonProperty("code")]
        public long Code { get; set; }

        [JsonProperty("ptoType")]
        public string PtoType { get; set; }

        [JsonProperty("ptoTypeId")]
        public long PtoTypeId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("dates")]
        public System.DateTimeOffset[] Dates { get; set; }
    }

    public static class Serialize
    {
        public static string ToJson(this Models.v2.ApiV2ServiceResponse self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Date strings are not auto-parsed by the reader, so only the ISO converter turns them
        /// into dates, and a value with no offset is taken as UTC. Keys such as $type are not
        /// treated as metadata.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
