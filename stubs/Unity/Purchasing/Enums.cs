// Stand-in for Unity IAP's UnityEngine.Purchasing enums: product type, initialisation and purchase
// failure reasons, processing result and store error code (the values the game names or the stand-in store answers).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction
    }

    public enum PurchaseProcessingResult
    {
        Pending
    }

    // The stand-in store has no store-specific codes of its own.
    public enum StoreSpecificPurchaseErrorCode
    {
        Unknown
    }
}
