using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class EditPerkData
    {
        // Required Table
        // Represents the table identifier of the perk
        [JsonProperty("perk_id")]
        public int PerkID { get; set; }

        [JsonProperty("perk_variant")]
        public int PerkVariant { get; set; }
    }

    public sealed class EditPerkPayload : Payload
    {
        // Body Payload
        [JsonProperty("data")]
        public EditPerkData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
