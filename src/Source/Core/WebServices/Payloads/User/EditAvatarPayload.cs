using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class EditAvatarData
    {
        // Required Table
        // Represents the table identifier of the avatar
        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }
    }

    public sealed class EditAvatarPayload : Payload
    {
        // Body Payload
        [JsonProperty("data")]
        public EditAvatarData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
