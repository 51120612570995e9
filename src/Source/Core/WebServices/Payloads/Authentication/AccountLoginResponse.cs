using Newtonsoft.Json;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountLoginResponse : Response
    {
        // Response Body for Account Login
        [JsonProperty("data")]
        public AccountLoginResponseData Data { get; set; }
    }

    // Response Body for Login Response Data Object
    public sealed class AccountLoginResponseData
    {
        // Bool For Finding User
        [JsonProperty("user_found")]
        public bool UserFound { get; set; }
    }
}
