using System;
using System.Linq;

using Newtonsoft.Json;

namespace AlreLio.Models
{
    /// <summary>
    /// Object containing the aouth response from the API services
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// The JSON key is "access_token", although the property name is spelled AcessToken.
        /// Renaming the property does not change what is read, but renaming the key does.
        /// </summary>
        [JsonProperty("access_token")]
        public string AcessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshTokenId { get; set; }
        /// <summary>
        /// The keys below map the login response fields. ".issued" and ".expires" are kept as raw
        /// strings and are not parsed into dates.
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }
        /// <summary>
        /// The value must be a GUID string. A malformed value makes deserialization throw instead
        /// of leaving the property empty.
        /// </summary>
        [JsonProperty("dradenoUserId")]
        public Guid DradenoUserId { get; set; }
        [JsonProperty(".issued")]
        public string IssuedAt { get; set; }
        [JsonProperty(".expires")]
        public string ExpiresAt { get; set; }
        /// <summary>
        /// Error on login and authentication
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
        /// <summary>
        /// Description of Error on login and authentication
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
