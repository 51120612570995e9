using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// One loadout of a user as the game server receives it.
    /// </summary>
    public sealed class UserLoadoutData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("primary_id")]
        public int PrimaryID { get; set; }

        [JsonProperty("secondary_id")]
        public int SecondaryID { get; set; }
    }
}
