using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The request for the local user's own data.
    /// </summary>
    public sealed class UserDataPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload AuthPayload { get; set; }
    }
}
