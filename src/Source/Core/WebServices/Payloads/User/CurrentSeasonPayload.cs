/*
 * Request body for the current season; it carries only an "auth" object.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class CurrentSeasonPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
