// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing and the store behind it. No app store
// runs on this machine: with no products configured, initialisation fails as Unity's does; otherwise the
// store lists the configured products and answers every purchase unpaid (PaymentDeclined), so nothing
// the program does marks a product bought.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            var store = new UnpaidStore(listener, builder.Products);
            listener.OnInitialized(store, store);
        }

        private sealed class UnpaidStore : IStoreController, IExtensionProvider, IAppleExtensions, ITransactionHistoryExtensions
        {
            private readonly IStoreListener _listener;
            private readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();
            private Action<Product> _deferredListener;
            private PurchaseFailureDescription _lastFailure;

            public UnpaidStore(IStoreListener listener, List<ProductDefinition> definitions)
            {
                _listener = listener;
                foreach (ProductDefinition definition in definitions)
                {
                    _products[definition.id] = new Product(definition, new ProductMetadata(definition.id), null, null);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default;
            }

            public void InitiatePurchase(string productId, string payload)
            {
                if (!_products.TryGetValue(productId, out Product product))
                {
                    _lastFailure = new PurchaseFailureDescription($"No product {productId} in the store.");
                    _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }

                _lastFailure = new PurchaseFailureDescription($"No store on this machine takes payment for {productId}.");
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            // Nothing is ever pending at a store that takes no payment; confirming leaves nothing to close.
            public void ConfirmPendingPurchase(Product product)
            {
            }

            // Deferred payments (Ask to Buy) never happen here, so the listener is kept but never called.
            public void RegisterPurchaseDeferredListener(Action<Product> callback)
            {
                _deferredListener = callback;
            }

            public PurchaseFailureDescription GetLastPurchaseFailureDescription()
            {
                return _lastFailure;
            }

            public StoreSpecificPurchaseErrorCode GetLastStoreSpecificPurchaseErrorCode()
            {
                return StoreSpecificPurchaseErrorCode.Unknown;
            }
        }
    }
}
