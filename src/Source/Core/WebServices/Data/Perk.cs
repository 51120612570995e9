/*
 * A perk catalog entry that Json.NET fills from snake_case keys: text, duration, level, rarity and
 * blueprint cost.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A perk of the catalog (its ID is a PerkType value).
    /// </summary>
    [Serializable]
    public sealed class Perk : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("duration_time")]
        public float DurationTime { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        /// <summary>
        /// An absent key leaves this count at 0, since Json.NET sets only the properties it finds.
        /// </summary>
        [JsonProperty("blueprints_needed")]
        public int BlueprintsNeeded { get; set; }
    }
}
