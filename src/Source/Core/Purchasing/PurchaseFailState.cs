namespace Source.Core.Purchasing
{
    /// <summary>
    /// Values are implicit and start at zero in declared order. Inserting or reordering entries
    /// changes the number of every later state, and any stored number then maps to a different
    /// state.
    /// </summary>
    public enum PurchaseFailState
    {
        PurchasingUnavailable, // Impossible state - callback only invoked when purchasing is available
        ExistingPurchasePending, // Impossible (in single player) - multiple purchase purchases not possible
        ProductUnavailable, // Impossible - invoked when Unity Services product not on Steam
        SignatureInvalid,  // Unlikely - validate receipt using API failure
        UserCancelled,  // Will occur when player cancels in Steam window
        PaymentDeclined, // Will occur when the purchase window fails due to payment gateway
        DuplicateTransaction, // Impossible - Steam only provides one way to complete payment
        Unknown, // Unknown - potential occurrence
        PurchasingServiceNotInitialized, // Unlikely - race condition if player clicks quickly after entering store
        InitializationError, // Unlikely
        VerificationError,
        RedemptionError,
        ReceiptBelongsToOtherUser, // Unlikely - A receipt belongs to a different user ID than the currently logged-in player
    }
}
