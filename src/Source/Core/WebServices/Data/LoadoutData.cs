using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating to a player's loadout of weapons.
    /// </summary>
    [Serializable]
    public sealed class LoadoutData {
        /// <summary>
        /// Initializes a new Loadout Data.
        /// </summary>
        public LoadoutData() { }

        /// <summary>
        /// The loadout's sequential index.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// The loadout's name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// The weapon ID assigned to the primary slot.
        /// </summary>
        [JsonProperty("primary_id")]
        public int PrimaryID { get; set; }
        /// <summary>
        /// The weapon ID assigned to the secondary slot.
        /// </summary>
        [JsonProperty("secondary_id")]
        public int SecondaryID { get; set; }
    }
}
