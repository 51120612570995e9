/*
 * Payload of a verification reply: two flags describing the code's state, plus a MidatorID and
 * MidatorToken pair, both kept as strings.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;

    public sealed class AccountVerifyResponseData
    {
        [JsonProperty("code_expired")]
        public bool CodeExpired { get; set; }

        [JsonProperty("code_invalid")]
        public bool CodeInvalid { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("midator_token")]
        public string MidatorToken { get; set; }
    }
}
