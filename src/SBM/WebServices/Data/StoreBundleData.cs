using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SBM.WebServices.Data {
    /// <summary>
    /// A bundle the store sells: its items, its category and its price in gold, paragon or money.
    /// </summary>
    [Serializable]
    public sealed class StoreBundleData {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The store visual data shown for the bundle; 0 to show its first item instead.
        /// </summary>
        [JsonProperty("asset_id")]
        public int AssetID { get; set; }

        [JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [JsonProperty("items")]
        public List<StoreBundleItemData> Items { get; set; }

        [JsonProperty("price_gold")]
        public int PriceGold { get; set; }

        [JsonProperty("price_paragon")]
        public int PriceParagon { get; set; }

        /// <summary>
        /// The price in US dollars, as text ("4.99"); empty when the bundle is sold for game currency.
        /// </summary>
        [JsonProperty("price_usd")]
        public string PriceUSD { get; set; }

        /// <summary>
        /// The product's stock keeping unit, reported with purchases.
        /// </summary>
        [JsonProperty("sku")]
        public string SKU { get; set; }

        [JsonProperty("google_id")]
        public string GoogleID { get; set; }

        [JsonProperty("itunes_id")]
        public string ITunesID { get; set; }

        /// <summary>
        /// Whether the bundle can be shown: it has an ID and an asset or an item to show.
        /// </summary>
        public bool IsValid() {
            return ID > 0 && (AssetID != 0 || (Items != null && Items.Count > 0));
        }
    }
}
