using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class EditLoadoutPayload : Payload
    {
        // Body in the Request to change the Loadout
        [JsonProperty("data")]
        public LoadoutData Data { get; set; }
        
        // Authentication Payload Required for Authentication
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
