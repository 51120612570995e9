using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// What a recipe takes or gives: weapons and currencies.
    /// </summary>
    [Serializable]
    public sealed class WeaponRecipeCost {
        [JsonProperty("weapons")]
        public WeaponIngredient[] Weapons { get; set; }

        [JsonProperty("currencies")]
        public CurrencyData[] Currencies { get; set; }
    }
}
