using System;

namespace SBM.WebServices.Data
{
    /// <summary>
    /// A category of the store.
    /// </summary>
    [Serializable]
    public class StoreBundleCategoryData
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
