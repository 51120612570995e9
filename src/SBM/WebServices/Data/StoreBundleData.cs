using System;
using System.Collections.Generic;

namespace SBM.WebServices.Data
{
    /// <summary>
    /// A bundle sold in the store, with its prices and the platform stores' product ids.
    /// </summary>
    [Serializable]
    public class StoreBundleData
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int AssetID { get; set; }

        public int CategoryID { get; set; }

        public List<StoreBundleItemData> Items { get; set; } = new List<StoreBundleItemData>();

        public int PriceGold { get; set; }

        public int PriceParagon { get; set; }

        public string PriceUSD { get; set; }

        public string GoogleID { get; set; }

        public string ITunesID { get; set; }

        /// <summary>
        /// True when the bundle can be shown: it has an id and either an asset or an item to show.
        /// </summary>
        public bool IsValid()
        {
            return ID > 0 && (AssetID != 0 || (Items != null && Items.Count > 0));
        }
    }
}
