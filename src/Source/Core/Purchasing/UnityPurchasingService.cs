/*
 * Runs in-app purchases through Unity IAP, with a server round trip at each stage. Initialize
 * registers a consumable product for each store bundle that has an ID for the current platform,
 * and OnInitialized stores the controller that later starts purchases. Purchase asks the server
 * for an order, and OnInitializePurchase then starts the store purchase with that order ID as
 * payload. ProcessPurchase sends the receipt for verification and holds the product as pending,
 * OnVerifyPurchase asks the server to redeem, and OnRedeemPurchase confirms the pending product
 * and applies inventory updates. _isCurrentlyProcessingPurchase allows one purchase at a time, and
 * signals report success, failure, deferral and analytics.
 */
using System;
using System.Collections.Generic;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Store;
using Source.Core.WebServices.Responses.User;
using Source.Core.Caches;
using SBM.Logging;
using UnityEngine;

using SBM.Utility;
using SBM.WebServices.Data;

using IDs = UnityEngine.Purchasing.IDs;
using PurchaseFailureDescription = UnityEngine.Purchasing.Extension.PurchaseFailureDescription;

using SBM.DependencyInjection;
using UnityEngine.Purchasing;

namespace Source.Core.Purchasing
{
  public sealed class UnityPurchasingService : IPurchasingService, IInitialize, IDisposable, IStoreListener
  {
    [Inject]
    private ISBMLog Logger { get; set; }

    [Inject]
    private IDataService DataService { get; set; }
    
    [Inject]
    private IClientAPIService ClientAPIService { get; set; }

    [Inject]
    private IPlayerCache PlayerCache { get; set; }

    /* Signals */
    [Inject]
    private PurchaseSuccessSignal PurchaseSuccessSignal { get; set; }
    [Inject]
    private PurchaseFailureSignal PurchaseFailureSignal { get; set; }
    [Inject]
    private PurchaseDeferredSignal PurchaseDeferredSignal { get; set; }
    [Inject]
    private PurchaseInitializeAnalyticsSignal PurchaseInitializeAnalyticsSignal { get; set; }
    [Inject]
    private PurchaseAuthorizedAnalyticsSignal PurchaseAuthorizedAnalyticsSignal { get; set; }
    [Inject]
    private PurchaseFinalizedAnalyticsSignal PurchaseFinalizedAnalyticsSignal { get; set; }

    /* IPurchasingService implementation */
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Must run before Purchase: it fills the product catalogue Unity IAP checks, and IsInitialized
    /// only becomes true when the store later calls OnInitialized.
    /// </summary>
    public void Initialize()
    {
      StandardPurchasingModule purchasingModule = StandardPurchasingModule.Instance();
      ConfigurationBuilder configurationBuilder = ConfigurationBuilder.Instance(purchasingModule);

      /* Grab a list of bundles from the DataService to send to IAP to verify availability */
      List<StoreBundleData> storeBundleDatas = DataService.StoreBundles;
      // Holds store IDs already added, so a later bundle with the same Google or iTunes ID is
      // skipped and each store ID maps only to the first bundle that uses it.
      List<string> cachedIDs = new List<string>(storeBundleDatas.Count);
      for (int i = 0; i < storeBundleDatas.Count; i++)
      {
        StoreBundleData storeBundleData = storeBundleDatas[i];
        string bundleID = storeBundleData.ID.GetIntStringFromLUT();
        IDs storeSpecificID = new IDs();

        /* Set store specific IDs */
        if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(storeBundleData.GoogleID) && !cachedIDs.Contains(storeBundleData.GoogleID))
        {
          // Android registers only the Google ID, and platforms other than Android, iOS and tvOS
          // register no products at all.
          storeSpecificID.Add(storeBundleData.GoogleID, GooglePlay.Name);
          cachedIDs.Add(storeBundleData.GoogleID);
          // The product ID is the bundle ID string, which ProcessPurchase and OnPurchaseFailed
          // parse back into an int.
          configurationBuilder.AddProduct(bundleID, ProductType.Consumable, storeSpecificID);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer ||
                 Application.platform == RuntimePlatform.tvOS)
        {
          // On iOS and tvOS a bundle without an iTunes ID is left out of the catalogue, so it
          // cannot be bought there.
          if (!string.IsNullOrEmpty(storeBundleData.ITunesID) && !cachedIDs.Contains(storeBundleData.ITunesID))
          {
            storeSpecificID.Add(storeBundleData.ITunesID, AppleAppStore.Name);
            cachedIDs.Add(storeBundleData.ITunesID);
            configurationBuilder.AddProduct(bundleID, ProductType.Consumable, storeSpecificID);
          }
        }
      }

      // A thrown exception is only logged; IsInitialized stays false, so Purchase keeps failing
      // with PurchasingServiceNotInitialized.
      try
      {
        UnityPurchasing.Initialize(this, configurationBuilder);
      }
      catch (Exception e)
      {
        Logger.LogError($"UnityPurchasing.Initialize failed! Exception:");
        Logger.LogException(e);
      }
    }

    public void Dispose()
    {
      Logger = null;
      DataService = null;
      ClientAPIService = null;
      PlayerCache = null;
      this.PurchaseSuccessSignal = null;
      this.PurchaseFailureSignal = null;
      this.PurchaseDeferredSignal = null;
      this.PurchaseInitializeAnalyticsSignal = null;
      this.PurchaseAuthorizedAnalyticsSignal = null;
      this.PurchaseFinalizedAnalyticsSignal = null;
    }

    /// <summary>
    /// Binding the handlers once lets every server call reuse the same delegate instances instead
    /// of converting the method group on each request.
    /// </summary>
    public UnityPurchasingService()
    {
      _onVerifyPurchase = OnVerifyPurchase;
      _onRedeemPurchase = OnRedeemPurchase;
      _onInitializePurchase = OnInitializePurchase;
    }

    /// <summary>
    /// Set in OnInitialized and used both to start purchases and to confirm them after redemption.
    /// </summary>
    private IStoreController _controller;
    /// <summary>
    /// Products the store has handed to ProcessPurchase, keyed by transaction ID, kept until
    /// redemption confirms them; created in OnInitialized.
    /// </summary>
    private Dictionary<string, Product> _pendingPurchases;
    /// <summary>
    /// Order ID from the last server initialization; it is sent as the store payload and with
    /// verification, then reset to 0 once verification is requested.
    /// </summary>
    private ulong _lastInitializedOrderID;
    /// <summary>
    /// Set by Purchase; cleared on each failure path and at the start of OnRedeemPurchase.
    /// </summary>
    private bool _isCurrentlyProcessingPurchase;
    private readonly ResponseHandler<VerifyPurchaseResponse> _onVerifyPurchase;
    private readonly ResponseHandler<RedeemPurchaseResponse> _onRedeemPurchase;
    private readonly ResponseHandler<InitializePurchaseResponse> _onInitializePurchase;
    private ITransactionHistoryExtensions _transactionHistoryExtensions;
    
    /* IStoreListener Implementation */
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
      IAppleExtensions appleExtensions = extensions.GetExtension<IAppleExtensions>();
      /* We need a listener to fire during OnPurchaseDeferred. The consequence of this is that
       * if we have a listener in place when OnPurchaseDeferred is called, we don't have to check for pending
       * purchases.
       */
      appleExtensions.RegisterPurchaseDeferredListener(OnPurchaseDeferred);

      _transactionHistoryExtensions = extensions.GetExtension<ITransactionHistoryExtensions>();
      _controller = controller;
      // A fresh dictionary on each initialization drops any products held from before.
      _pendingPurchases = new Dictionary<string, Product>();

      // Purchase checks this flag, so purchases are accepted only from this point on.
      IsInitialized = true;
    }

    public void OnInitializeFailed(InitializationFailureReason failReason)
    {
      Logger.LogError($"UnityPurchasingService Initialization failed! Fail Reason: {failReason}");
    }
    
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failReason)
    {
      // A store failure ends the current purchase, so Purchase may be called again.
      _isCurrentlyProcessingPurchase = false;

      // A missing product or definition gives "NULL" here, and the check below then skips the
      // analytics signal.
      string productID = product?.definition?.id ?? "NULL";

      // The store-specific error code and description come from the transaction history extension,
      // which only exists after OnInitialized.
      if (IsInitialized && _transactionHistoryExtensions != null)
      {
        /* grabbing this information, in my testing, was returning something useful for Google Play Store. */
        StoreSpecificPurchaseErrorCode storeSpecificErrorCode =
          _transactionHistoryExtensions.GetLastStoreSpecificPurchaseErrorCode();
        PurchaseFailureDescription failureDescription =
          _transactionHistoryExtensions.GetLastPurchaseFailureDescription();

        Logger.LogError($"Purchase failed! Product ID: {productID} - Reason: {failReason} - Store Error: {storeSpecificErrorCode} - Error Description: {failureDescription?.message ?? "NULL"}");
      }
      else
      {
        Logger.LogError($"Purchase failed! Product ID: {productID} - Reason: {failReason}");
      }
      
      // Maps the store reason to the game's fail state; for example UserCancelled stays
      // UserCancelled, and any reason not listed in GetFailState becomes Unknown.
      PurchaseFailureSignal.Fire(GetFailState(failReason));

      if (product?.definition?.id != null)
      {
        // Reports the authorization as failed, against the order ID still held from
        // OnInitializePurchase.
        if (int.TryParse(productID, out int bundleID))
        { PurchaseAuthorizedAnalyticsSignal?.Fire(_lastInitializedOrderID, bundleID, false); }
        else { Logger.LogError($"No valid {nameof(bundleID)} could be parsed out of Unity product definition: {product.definition.id}"); }
      }
    }

    /// <summary>
    /// Called by the store once payment is authorized; the product stays unconfirmed until
    /// OnRedeemPurchase confirms it.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
    {
      Product product = purchaseEventArgs.purchasedProduct;
      // Dictionary.Add throws if this transaction ID is already held, before any verification
      // starts.
      _pendingPurchases.Add(product.transactionID, product);

      Logger.Log($"Processing purchase result for product with ID: {product.definition.id}");

      Logger.Log($"HasReceipt: {product.hasReceipt}");
      Logger.Log(product.receipt);

      // Product IDs were registered as bundle ID strings, so a non-numeric ID means no
      // verification request is sent.
      if (int.TryParse(product.definition.id, out int bundleID))
      {
        PurchaseAuthorizedAnalyticsSignal?.Fire(_lastInitializedOrderID, bundleID, true);
        
        string retailer = RetailerUtility.GetCurrentRetailer();
        // The server checks the receipt against the order from InitializePurchase, and its reply
        // arrives in OnVerifyPurchase.
        ClientAPIService.VerifyPurchase(retailer, product.receipt, _lastInitializedOrderID, product.transactionID,
          _onVerifyPurchase);

        // Once verification is requested the order ID is reset to 0, which later failure analytics
        // report until the next order arrives.
        _lastInitializedOrderID = 0;
      }
      else { Logger.LogError($"No valid {nameof(bundleID)} could be parsed out of Unity product definition: {product.definition.id}"); }
      
      /* As part of add pending (deferred) purchases support, a delay of handling pending
       * purchase has been added into Unity IAP's ProcessPurchase flow to enable the cross
       * platform game logic to roll back the game state if a pending purchase is cancelled
       * by the user.
       * See https://docs.unity3d.com/Packages/com.unity.purchasing@4.12/manual/DealingWithDeferredPurchases.html
       * for reference.
       */
      return PurchaseProcessingResult.Pending;
    }
    
    /* Non-Interface Methods */
    /// <summary> Initializes the purchasing process by initializing the purchase process on the server.</summary>
    public void Purchase(int productID)
    {
      // Only one purchase may run at a time; a second call is refused with InitializationError and
      // leaves the running one untouched.
      if (_isCurrentlyProcessingPurchase)
      {
        Logger.LogError($"{nameof(UnityPurchasingService)}.{nameof(Purchase)} called while another purchase is processing!");
        PurchaseFailureSignal.Fire(PurchaseFailState.InitializationError);
        return;
      }

      if (!IsInitialized)
      {
        Logger.LogError($"{nameof(Purchase)} called while the purchasing service was not initialized!");
        PurchaseFailureSignal.Fire(PurchaseFailState.PurchasingServiceNotInitialized);
        return;
      }

      // Set before the server call, so a repeat call during the round trip is refused.
      _isCurrentlyProcessingPurchase = true;

      string retailer = RetailerUtility.GetCurrentRetailer();
      
      PurchaseInitializeAnalyticsSignal?.Fire(productID);
      // The server creates an order for this product and OnInitializePurchase receives it.
      ClientAPIService.InitializePurchase(retailer, productID, _onInitializePurchase);
    }

    /* Helper Methods */
    private static PurchaseFailState GetFailState(PurchaseFailureReason failReason)
    {
      switch (failReason)
      {
        case PurchaseFailureReason.PurchasingUnavailable:
          return PurchaseFailState.PurchasingUnavailable;
        case PurchaseFailureReason.ExistingPurchasePending:
          return PurchaseFailState.ExistingPurchasePending;
        case PurchaseFailureReason.ProductUnavailable:
          return PurchaseFailState.ProductUnavailable;
        case PurchaseFailureReason.SignatureInvalid:
          return PurchaseFailState.SignatureInvalid;
        case PurchaseFailureReason.UserCancelled:
          return PurchaseFailState.UserCancelled;
        case PurchaseFailureReason.PaymentDeclined:
          return PurchaseFailState.PaymentDeclined;
        case PurchaseFailureReason.DuplicateTransaction:
          return PurchaseFailState.DuplicateTransaction;
        default:
          return PurchaseFailState.Unknown;
      }
    }

    /// <summary>
    /// Registered with the Apple extension in OnInitialized; a deferred purchase only fires the
    /// signal and does not clear the busy flag.
    /// </summary>
    private void OnPurchaseDeferred(Product deferredProduct)
    {
      Logger.Log($"{nameof(deferredProduct)}! id : {deferredProduct.definition.id} | localTitle: {deferredProduct.metadata.localizedTitle}");
      PurchaseDeferredSignal.Fire();
    }
    
    /* Retailer Services */
    private void OnInitializePurchase(InitializePurchaseResponse response)
    {
      // A server refusal ends the purchase here, before the store is involved at all.
      if (!response.Success)
      {
        Logger.LogError($"InitializePurchase Error: {response.Error}");
        _isCurrentlyProcessingPurchase = false;
        PurchaseFailureSignal.Fire(PurchaseFailState.InitializationError);
        return;
      }
      
      InitializePurchaseResponseData data = response.Data;
      _lastInitializedOrderID = data.OrderID;
      
      string bundleID = data.BundleID.GetIntStringFromLUT();
      // The server's bundle ID is turned back into the product ID registered in Initialize, and
      // the order ID travels as the store payload.
      _controller.InitiatePurchase(bundleID, _lastInitializedOrderID.ToString());
    }

    private void OnVerifyPurchase(VerifyPurchaseResponse response)
    {
      // A failed verification clears the busy flag, but the product stays in _pendingPurchases and
      // unconfirmed with the store.
      if (!response.Success)
      {
        Logger.LogError($"VerifyPurchase Error: {response.Error}");
        _isCurrentlyProcessingPurchase = false;
        // Platform code 1 is reported as ReceiptBelongsToOtherUser; any other code, or a missing
        // error, is reported as VerificationError.
        if (response.Error?.PlatformCode == 1)
        {
          PurchaseFailureSignal.Fire(PurchaseFailState.ReceiptBelongsToOtherUser);
          Logger.LogWarning("ReceiptBelongsToOtherUser Error!");
        }
        else
        {
          PurchaseFailureSignal.Fire(PurchaseFailState.VerificationError);
        }
        return;
      }
      
      /* Redeem the purchase, validating with the server and getting our loot. */
      VerifyPurchaseResponseData data = response.Data;
      // Redemption uses the order and transaction IDs echoed by the server, and that transaction
      // ID later finds the pending product.
      ClientAPIService.RedeemPurchase(data.OrderID, data.TransactionID, _onRedeemPurchase);
    }

    private void OnRedeemPurchase(RedeemPurchaseResponse response)
    {
      // Redemption ends the purchase whatever the outcome, so the flag is cleared before any
      // checks.
      _isCurrentlyProcessingPurchase = false;
      RedeemPurchaseResponseData data = response.Data;
      // A success reply that carries no data is treated as a failure too.
      if (!response.Success || data == null)
      {
        Logger.LogError($"RedeemPurchase Error: {response.Error}");
        if (data?.TransactionID == null)
        {
          Logger.LogError($"{nameof(data)} == null: {data == null} | {nameof(data)}.{nameof(data.TransactionID)} == null: {data?.TransactionID == null}");
        }
        PurchaseFailureSignal.Fire(PurchaseFailState.RedemptionError);
        return;
      }

      /* Close out Unity's purchase recordkeeping. They use the receipt data for these */
      string transactionID = data.TransactionID;
      // Looked up by the transaction ID the server returns, which has to match the one stored in
      // ProcessPurchase.
      _pendingPurchases.TryGetValue(transactionID, out Product purchasedProduct);
      if (purchasedProduct != null)
      {
        // Confirming tells Unity IAP the consumable was delivered, and removing the entry leaves
        // only unfinished purchases in the dictionary.
        _controller.ConfirmPendingPurchase(purchasedProduct);
        _pendingPurchases.Remove(transactionID);
      }
      else
      {
        Logger.LogError($"{nameof(transactionID)}: {transactionID} doesn't match to a {nameof(Product)} in {nameof(_pendingPurchases)}");
      }

      /* sort out the inventory updates. */
      PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
      
      StoreBundleData storeBundleData = DataService.GetStoreBundleData(data.BundleID);

      if (storeBundleData == null)
      {
        Logger.LogError($"No bundle found for BundleID received from RedeemPurchase ({data.BundleID}).");
      }
      
      // Success fires even when the bundle lookup returned null, so listeners may receive null.
      PurchaseSuccessSignal.Fire(storeBundleData);
      PurchaseFinalizedAnalyticsSignal?.Fire(data.BundleID);
    }
  }
}
