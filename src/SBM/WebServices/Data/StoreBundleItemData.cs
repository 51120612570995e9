using System;

namespace SBM.WebServices.Data
{
    /// <summary>
    /// One item of a store bundle.
    /// </summary>
    [Serializable]
    public class StoreBundleItemData
    {
        public int ItemTypeID { get; set; }

        public int ItemID { get; set; }

        public int Amount { get; set; }
    }
}
