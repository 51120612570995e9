/*
 * Payload of an account-switch reply: a status, a flag and the user id.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class AccountSwitchResponseData
    {
        /// <summary>
        /// StringEnumConverter matches the JSON string against AccountStatus member names instead
        /// of expecting a number, and a name that matches no member makes deserialization throw.
        /// </summary>
        [JsonProperty("account_status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountStatus AccountStatus { get; set; }

        [JsonProperty("requires_midator_id")]
        public bool RequiresMidatorID { get; set; }

        [JsonProperty("user_id")]
        public int UserID { get; set; }
    }
}
