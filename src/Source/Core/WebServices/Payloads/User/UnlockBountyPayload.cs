using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class BountyData
    {
        // Required Table
        // Represents the table identifier of the bounty
        [JsonProperty("slot_id")]
        public int SlotID { get; set; }
    }

    public sealed class UnlockBountyPayload : Payload
    {
        // Body Payload
        [JsonProperty("data")]
        public BountyData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
