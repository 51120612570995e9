using Newtonsoft.Json;
using System;

namespace SBM.WebServices.Data {
    /// <summary>
    /// One item of a store bundle: its type (a StoreBundleItemType), which one and how many.
    /// </summary>
    [Serializable]
    public sealed class StoreBundleItemData {
        [JsonProperty("item_type_id")]
        public int ItemTypeID { get; set; }

        [JsonProperty("item_id")]
        public int ItemID { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
