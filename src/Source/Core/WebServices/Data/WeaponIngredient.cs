using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A weapon (by ID) and how many of it a recipe takes.
    /// </summary>
    [Serializable]
    public sealed class WeaponIngredient {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
