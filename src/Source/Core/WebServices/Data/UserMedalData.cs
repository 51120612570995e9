using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a player's medal.
    /// </summary>
    [Serializable]
    public sealed class UserMedalData {
        /// <summary>
        /// Initializes a new User Medal Data.
        /// </summary>
        public UserMedalData() { }

        /// <summary>
        /// The medal's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// The number of medals collected.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
