using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class BadgeData
    {
        // Required Table
        // Represents the table identifier of the Badge
        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }
    }

    public sealed class EditBadgePayload : Payload
    {
        // Body Data
        [JsonProperty("data")]
        public BadgeData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
