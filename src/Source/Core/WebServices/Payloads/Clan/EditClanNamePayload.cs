using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    public sealed class EditClanNameData
    {
        // Required Table
        // Represents the table identifier of the clan
        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        // New Name of Clan
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public sealed class EditClanNamePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public EditClanNameData Data { get; set; }
    }
}
