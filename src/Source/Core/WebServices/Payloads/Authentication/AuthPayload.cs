using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The credentials of an authenticated user, sent as the "auth" object of a request.
    /// </summary>
    public sealed class AuthPayload
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("user_token")]
        public string UserToken { get; set; }
    }
}
