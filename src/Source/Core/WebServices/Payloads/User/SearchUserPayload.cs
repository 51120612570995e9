using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public class SearchUserData
    {
        // Search is done based on Midator User Name
        [JsonProperty("alias")]
        public string Alias { get; set; }
    }

    public sealed class SearchUserPayload : Payload
    {
        // Body Payload
        [JsonProperty("data")]
        public SearchUserData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
