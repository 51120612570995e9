using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// How a weapon (its ID) is crafted and what recycling it costs and gives.
    /// </summary>
    [Serializable]
    public sealed class WeaponRecipe : BaseData {
        [JsonProperty("recipe")]
        public WeaponRecipeCost Recipe { get; set; }

        [JsonProperty("recycle_cost")]
        public WeaponRecipeCost RecycleCost { get; set; }

        [JsonProperty("recycle_reward")]
        public int RecycleReward { get; set; }
    }
}
