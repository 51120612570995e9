using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a player's perk.
    /// </summary>
    [Serializable]
    public sealed class PlayerPerkData {
        /// <summary>
        /// Initializes a new Player Perk Data.
        /// </summary>
        public PlayerPerkData() { }

        /// <summary>
        /// The perk's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// Whether the player owns the perk.
        /// </summary>
        [JsonProperty("is_owned")]
        public bool IsOwned { get; set; }
        /// <summary>
        /// The number of blueprints the player has for the perk.
        /// </summary>
        [JsonProperty("blueprints_collected")]
        public int BlueprintsCollected { get; set; }
    }
}
