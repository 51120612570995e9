using Newtonsoft.Json;
using System;

namespace SBM.WebServices.Data {
    /// <summary>
    /// A category (tab) of the store.
    /// </summary>
    [Serializable]
    public sealed class StoreBundleCategoryData {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
