/*
 * A challenge catalog entry read from JSON: a base requirement and gold reward, each stored next
 * to its own multiplier.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A challenge of the catalog; each level multiplies its requirement and reward.
    /// </summary>
    [Serializable]
    public sealed class Challenge : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("requirement_amount")]
        public int RequirementAmount { get; set; }

        /// <summary>
        /// Both multipliers are stored exactly as read; this class combines neither with its base
        /// amount, so any scaling per level happens in the code that reads them.
        /// </summary>
        [JsonProperty("requirement_multiplier")]
        public float RequirementMultiplier { get; set; }

        [JsonProperty("reward_gold")]
        public int RewardGold { get; set; }

        [JsonProperty("reward_multiplier")]
        public float RewardMultiplier { get; set; }
    }
}
