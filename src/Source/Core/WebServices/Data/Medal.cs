/*
 * A medal catalog entry read by Json.NET: display text, category, asset, visibility flags and an
 * XP factor.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A medal of the catalog (its ID is an AwardMedalType value).
    /// </summary>
    [Serializable]
    public sealed class Medal : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

        [JsonProperty("is_mystery")]
        public bool IsMystery { get; set; }

        /// <summary>
        /// A float factor stored as read; nothing here applies it to any XP amount.
        /// </summary>
        [JsonProperty("xp_multiplier")]
        public float XPMultiplier { get; set; }
    }
}
