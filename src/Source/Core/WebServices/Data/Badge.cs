/*
 * A badge catalog entry filled by Json.NET, with each property read from the snake_case key in its
 * attribute.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A badge of the catalog.
    /// </summary>
    [Serializable]
    public sealed class Badge : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Json.NET skips absent keys, so a missing category or rarity stays 0.
        /// </summary>
        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

        [JsonProperty("is_mystery")]
        public bool IsMystery { get; set; }
    }
}
