// Stand-in for Unity IAP's UnityEngine.Purchasing.ConfigurationBuilder, IDs, IPurchasingModule,
// StandardPurchasingModule and the store names GooglePlay/AppleAppStore: the list of products the
// game offers, each with its ids in the stores.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (_instance == null)
            {
                _instance = new StandardPurchasingModule();
            }
            return _instance;
        }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    // Store name -> the product's id in that store.
    public sealed class IDs
    {
        internal readonly Dictionary<string, string> StoreIds = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            StoreIds[store] = id;
        }
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The type and storeIDs are dropped and only the id is kept, whereas Unity records the
        /// product's type and its per-store ids.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (Products.FindIndex(p => p.id == id) < 0)
            {
                Products.Add(new ProductDefinition(id));
            }
            return this;
        }
    }
}
