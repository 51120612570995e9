using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A bounty pack: its rarity and how long and how much it takes to open.
    /// </summary>
    [Serializable]
    public sealed class Pack : BaseData {
        [JsonProperty("rarity")]
        public BountyRarity Rarity { get; set; }

        [JsonProperty("open_time_in_minutes")]
        public int OpenTimeInMinutes { get; set; }

        [JsonProperty("minutes_per_interval")]
        public int MinutesPerInterval { get; set; }

        [JsonProperty("cost_per_interval")]
        public int CostPerInterval { get; set; }
    }
}
