/*
 * Runs the store menu. On transition in, a coroutine grows or shrinks the pooled category views to
 * match the data service's bundle categories. It then fills each category, a frame at a time, and
 * only after that runs the base transition and checks prices against the player's currency. Gold
 * or paragon bundles go through a confirm dialog and a server call, whose reply updates the cached
 * balance and inventory. Other bundles go to the purchasing service, which answers through the
 * success, failure and deferred signals registered in Initialize and unregistered in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Utility;
using SBM.WebServices.Data;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Purchasing;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using UnityEngine;
using UnityEngine.UI;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace Source.Game.UI.Menus.Store
{
    public sealed class StoreView : MenuView
    {		
		#region Injected Dependencies

        [Inject] private StoreCategoryViewFactory StoreCategoryViewFactory { get; set; }
        [Inject] private StoreEntryFactory StoreEntryFactory { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IPurchasingService PurchasingService { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        [Inject] private IClientAPIService ClientAPIService { get; set; }
        [Inject] public IPlayerCache PlayerCache { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private CoinFountainFactory CoinFountainFactory { get; set; }
        [Inject] private Source.Game.UI.Menus.Armory.CurrencyView CurrencyView { get; set; }
        [Inject] public CustomColors CustomColors { get; private set; }
        
        // signal properties
        [Inject] private PurchaseSuccessSignal PurchaseSuccessSignal { get; set; }
        [Inject] private PurchaseFailureSignal PurchaseFailureSignal { get; set; }
        [Inject] private PurchaseDeferredSignal PurchaseDeferredSignal { get; set; }
        [Inject] private CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }

        #endregion Injected Dependencies

        #region Exposed Variables

        /// <summary>
        /// Each backing is exposed read-only, as are the currency sprites below. Populate hands
        /// this view to every category, which gives the categories access to them.
        /// </summary>
        [Header("Glow Backing Assets")]
        [SerializeField] private Sprite _glowBackingCommon;
        [SerializeField] private Sprite _glowBackingRare;
        [SerializeField] private Sprite _glowBackingEpic;
        [SerializeField] private Sprite _glowBackingLegendary;
        [SerializeField] private Sprite _glowBackingBlueprint;
        [SerializeField] private Sprite _glowBackingGold;
        [SerializeField] private Sprite _glowBackingParagon;
        public Sprite GlowBackingCommon => _glowBackingCommon;
        public Sprite GlowBackingRare => _glowBackingRare;
        public Sprite GlowBackingEpic => _glowBackingEpic;
        public Sprite GlowBackingLegendary => _glowBackingLegendary;
        public Sprite GlowBackingBlueprint => _glowBackingBlueprint;
        public Sprite GlowBackingGold => _glowBackingGold;
        public Sprite GlowBackingParagon => _glowBackingParagon;
        
        [Header("Currency Assets")] 
        [SerializeField] private Sprite _goldSprite;
        [SerializeField] private Sprite _paragonSprite;
        public Sprite GoldSprite => _goldSprite;
        public Sprite ParagonSprite => _paragonSprite;
        
        #endregion Exposed Variables
		
		#region Private Variables

        [SerializeField] private Transform _categoryListTransform;
        [SerializeField] private SpinnerTarget _spinnerTarget;
        [SerializeField] private GameObject _comingSoonRootObj;

        
        private StoreEntry _selectedEntry;
	    private List<StoreCategoryView> _storeCategoryViews;
	    /// <summary>
	    /// Created once in Awake, this same instance is given to every coin fountain and is later
	    /// unsubscribed from each attractor in OnParticleAttractorInitialParticleDeath.
	    /// </summary>
	    private InitialParticleDeath _attractorOnInitialParticleDeath;
        /// <summary>
        /// True from Awake until the first LerpCoroutine has finished its opening pause, so only
        /// the menu's first slide gets that pause.
        /// </summary>
        private bool _isFirstRun;
        
        /// <summary>
        /// Cached in Awake so both confirm callbacks in Purchase pass the same handler to the
        /// server call.
        /// </summary>
        private ResponseHandler<PurchaseWithGameCurrencyResponse> _onPurchaseWithGameCurrency;

        #endregion Private Variables
		
		#region Unity Lifecycle

        /// <summary>
        /// Sets up the list and both cached delegates before Initialize or any transition can use
        /// them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _isFirstRun = true;
            _storeCategoryViews = new List<StoreCategoryView>();
            _attractorOnInitialParticleDeath = OnParticleAttractorInitialParticleDeath;
            _onPurchaseWithGameCurrency = OnPurchaseWithGameCurrency;
        }

        /// <summary>
        /// Each registration uses a null check, so a signal that was not injected is skipped rather
        /// than throwing.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
      
            PurchaseSuccessSignal?.Register(OnPurchaseSuccess);
            PurchaseFailureSignal?.Register(OnPurchaseFailure);
            PurchaseDeferredSignal?.Register(OnPurchaseDeferred);
            CurrencyUpdatedSignal?.Register(OnCurrencyUpdated);
            RequestingGameSignal?.Register(OnRequestingGameSignal);
        }

        /// <summary>
        /// Unregisters exactly the handlers added in Initialize, then drops every injected
        /// reference.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            PurchaseSuccessSignal?.UnRegister(OnPurchaseSuccess);
            PurchaseFailureSignal?.UnRegister(OnPurchaseFailure);
            PurchaseDeferredSignal?.UnRegister(OnPurchaseDeferred);
            CurrencyUpdatedSignal?.UnRegister(OnCurrencyUpdated);
            RequestingGameSignal?.UnRegister(OnRequestingGameSignal);

            StoreCategoryViewFactory = null;
            StoreEntryFactory = null;
            DataService = null;
            PurchasingService = null;
            VisualDataService = null;
            ClientAPIService = null;
            PlayerCache = null;
            BadgeAtlas = null;
            Spinner = null;
            MessageBox = null;
            BlockingMessage = null;
            CoinFountainFactory = null;
            CurrencyView = null;
            CustomColors = null;
            PurchaseSuccessSignal = null;
            PurchaseFailureSignal = null;
            PurchaseDeferredSignal = null;
            CurrencyUpdatedSignal = null;
            RequestingGameSignal = null;
        }

        #endregion Unity Lifecycle
		
		#region Public Methods
		
		/// <summary>
		/// Started by OnMenuTransitionIn. The base transition waits until every category is filled,
		/// so the menu moves in with its content in place. Category i gets index i and
		/// bundleCategories[i], which relies on EnsureCategoryViewCount having made the two counts
		/// equal.
		/// </summary>
		private IEnumerator Populate(object menuContext)
		{
			// Make sure we have enough category views ready to go
			yield return EnsureCategoryViewCount();
			
			List<StoreBundleCategoryData> bundleCategories = DataService.StoreBundleCategories;
			// Populate each category with a row of item entries
			for (int i = 0; i < bundleCategories.Count; i++)
			{
				// Populate the category
				yield return _storeCategoryViews[i].Populate(this, i, bundleCategories[i], VisualDataService, BadgeAtlas, DataService, StoreEntryFactory, ValidRenderArea);

				// An extra frame between categories spreads the population work over several
				// frames.
				yield return null;
			}

			// Calls the base directly, because this class's override only starts this coroutine.
			base.OnMenuTransitionIn(menuContext);

			// Runs after the entries exist, so every category sees the current gold and paragon
			// totals.
			OnCurrencyUpdated();
		}

		/// <summary>
		/// Brings the view count to the category count. With 3 views and 5 categories it spawns 2,
		/// one per frame. With 5 views and 2 categories it releases the last 3 within a single
		/// frame. With equal counts it does nothing.
		/// </summary>
		private IEnumerator EnsureCategoryViewCount()
		{
			int bundleCategoryCount = DataService.StoreBundleCategories.Count;
			
			if (_storeCategoryViews.Count < bundleCategoryCount)
            {
				// We need more store category views. Spawn some new ones.
                int missingEntryCount = bundleCategoryCount - _storeCategoryViews.Count;
                for (int i = 0; i < missingEntryCount; i++)
				{
					StoreCategoryView storeCategory = StoreCategoryViewFactory.Spawn();
					// Passing false keeps the spawned view's local layout values relative to the
					// category list container.
					storeCategory.transform.SetParent(_categoryListTransform, false);
					_storeCategoryViews.Add(storeCategory);

					yield return null;
				}
			}
            else if (_storeCategoryViews.Count > bundleCategoryCount)
            {
				// We have too many store categories. Remove some.
                int difference = _storeCategoryViews.Count - bundleCategoryCount;
                for (int i = 0; i < difference; i++)
				{
					// Removing from the end keeps the surviving views at the same indices as the
					// categories they show.
					int index = _storeCategoryViews.Count - 1;
					StoreCategoryView category = _storeCategoryViews[index];
					category.Release();
					_storeCategoryViews.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Population and the base transition carry on inside Populate. This method only starts it
		/// and turns back on the 3D elements of the views it holds now, which OnMenuDeactivated
		/// turns off.
		/// </summary>
		protected override void OnMenuTransitionIn(object menuContext)
		{
			StartCoroutine(Populate(menuContext));

			for (int i = 0; i < _storeCategoryViews.Count; i++)
				_storeCategoryViews[i].Set3DElementsActive(true);
		}

		/// <summary>
		/// Called at the end of LerpCoroutine when the screen leaves the centre.
		/// </summary>
		protected override void OnMenuDeactivated()
		{
			for (int i = 0; i < _storeCategoryViews.Count; i++)
				_storeCategoryViews[i].Set3DElementsActive(false);
		}

		/// <summary>
		/// An unknown bundle ID does nothing. Gold is checked first, so a bundle priced in both
		/// gold and paragon is bought with gold. With PriceGold 0 and PriceParagon 50, the dialog
		/// asks "Buy item using 50 Paragon?". A bundle with neither price goes to the purchasing
		/// service, except in the editor, where nothing happens.
		/// </summary>
		public void Purchase(int bundleID)
		{
			StoreBundleData bundleData = DataService.GetStoreBundleData(bundleID);
			if (bundleData == null)
				return;
			
			bool priceIsGold = bundleData.PriceGold > 0;
			bool priceIsParagon = bundleData.PriceParagon > 0;
			if (priceIsGold || priceIsParagon)
			{
				// Confirm purchase through our message box
				string title = string.Format("Buy {0}?", bundleData.Name);
				string message = priceIsGold ? $"Buy item using {bundleData.PriceGold} Gold?" : $"Buy item using {bundleData.PriceParagon} Paragon?";
				
				// Temp variable we want to capture
				int tempBundleID = bundleID;
				if (priceIsGold)
				{
					// The spinner starts only inside the confirm callback. It is stopped by
					// OnPurchaseSuccess or OnPurchaseFailure, which are reached through the
					// response handler.
					MessageBox.Show(title, message, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
					{
						Spinner.SetIsSpinning(true, _spinnerTarget);
						// The server's reply arrives at OnPurchaseWithGameCurrency.
						ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.Gold, tempBundleID, _onPurchaseWithGameCurrency);
					});
				}
				else
				{
					MessageBox.Show(title, message, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
					{
						Spinner.SetIsSpinning(true, _spinnerTarget);
						ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.Paragon, tempBundleID, _onPurchaseWithGameCurrency);
					});
				}
			}
			else
			{
				// Only off in Unity Editor for testing purposes
				if (Application.platform != RuntimePlatform.WindowsEditor &&
				    Application.platform != RuntimePlatform.OSXEditor &&
				    Application.platform != RuntimePlatform.LinuxEditor)
				{
					// The spinner is stopped by whichever success, failure or deferred signal
					// handler answers.
					Spinner.SetIsSpinning(true, _spinnerTarget);
					PurchasingService.Purchase(bundleID);
				}
			}
		}

		/// <summary>
		/// The currency name goes into both the title and the body in lower case, for example "NOT
		/// ENOUGH gold".
		/// </summary>
		public void DisplayCantAffordDialog(bool isParagon)
		{
			string currencyName = isParagon ? "paragon" : "gold";
			MessageBox.Show($"NOT ENOUGH {currencyName}", $"You don't have enough {currencyName}. Visit the store to get more!",
				MessageBoxType.Confirm, "OK", "CANCEL");
		}

		#endregion Public Methods
		
		#region Private Methods

		/// <summary>
		/// On the first run the screen is snapped to its start placement and held there for 0.2
		/// seconds of frame time; elapsed is then reset. Every run then eases over 0.5 seconds with
		/// a quartic ease-out before activating or deactivating the menu.
		/// </summary>
		protected override IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to)
        {
            float elapsed = 0.0f;

            if (_isFirstRun)
            {
                PlaceScreen(from, to, 0f);

                while (elapsed < 0.2f)
                {
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                elapsed = 0f;
                _isFirstRun = false;
            }
            
            float duration = 0.5f;
            
            // Scroll
            while (elapsed < duration)
            {
                float interpolant = Quart.EaseOut(elapsed, 0f, 1f, duration);
                PlaceScreen(from, to, interpolant);

                elapsed += Time.deltaTime;
                yield return null;
            }
            // The loop stops before the interpolant reaches 1, so this snaps the screen exactly
            // onto its target.
            PlaceScreen(to);

            // Reaching the centre marks the menu active. Any other target hides the panel and
            // turns off the categories' 3D elements.
            if (to == ScreenPlacement.Center)
            {
                OnMenuActive();
            }
            else
            {
                ActivatePanel(false);
                OnMenuDeactivated();
            }

            // Clears the base class's reference to the running transition coroutine.
            _coroutine = null;
        }

		/// <summary>
		/// A failed reply is treated as InitializationError, which shows the "not available"
		/// message. On success the server's remaining amount replaces the cached balance rather
		/// than being subtracted locally. Inventory updates are then applied, and the shared
		/// success path runs with the bundle looked up again.
		/// </summary>
		private void OnPurchaseWithGameCurrency(PurchaseWithGameCurrencyResponse response)
		{
			if (!response.Success)
			{
				OnPurchaseFailure(PurchaseFailState.InitializationError);
				return;
			}

			// Update the player's data
			PurchaseWithGameCurrencyResponseData responseData = response.Data;
			
			// Get the data for the bundle
			var bundleData = DataService.GetStoreBundleData(responseData.BundleID);
			
			// Any currency value other than Gold is written to the paragon balance.
			var currency = (StoreBundleItemType) responseData.Currency;
			int currencyAmountLeft = responseData.CurrencyAmountLeft;
			
			// Update the player's gold or paragon based on which one they paid with, then send a success event.
			if (currency == StoreBundleItemType.Gold)
			{
				PlayerCache.UserData.Profile.Gold = currencyAmountLeft;
				CurrencyView.Refresh(tween: true);
			}
			else
			{
				PlayerCache.UserData.Profile.Paragon = currencyAmountLeft;
				CurrencyView.Refresh(tween: true);
			}
			
			// Inventory is updated before OnPurchaseSuccess, so the success path runs with the new
			// items already in the cache.
			PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
			OnPurchaseSuccess(bundleData);
		}

		/// <summary>
		/// Reached both from the purchase success signal and from the game-currency reply. A null
		/// bundle gives the message "Item successfully purchased!" and no fountain. Each item that
		/// grants gold or paragon starts a fountain of itemData.Amount particles that flies from
		/// this view to the matching currency locator.
		/// </summary>
		private void OnPurchaseSuccess(StoreBundleData bundleData)
		{
			Spinner.SetIsSpinning(false, _spinnerTarget);
			
			string itemName = bundleData?.Name ?? "Item";
			BlockingMessage.Display($"{itemName} successfully purchased!", duration: 1.5f);
			
			if (bundleData != null)
			{
				var items = bundleData.Items;
				for (int i = 0; i < items.Count; i++)
				{
					StoreBundleItemData itemData = bundleData.Items[i];
					StoreBundleItemType itemType = (StoreBundleItemType) itemData.ItemTypeID;
					if (itemType == StoreBundleItemType.Gold || itemType == StoreBundleItemType.Paragon)
					{
						bool storeItemIsGold = itemType == StoreBundleItemType.Gold;
						var particleType = storeItemIsGold ? ParticleAttractor.ParticleType.Gold : ParticleAttractor.ParticleType.Paragon;
						Vector3 currencyViewLocator = storeItemIsGold ? CurrencyView.GoldLocator : CurrencyView.ParagonLocator;

						// The cached delegate makes the first particle to die refresh the currency
						// display with a tween.
						CoinFountainFactory.StartNewCoinFountain(transform, transform.position, currencyViewLocator, itemData.Amount, particleType, _attractorOnInitialParticleDeath);
					}
				}
			}
		}

		/// <summary>
		/// States that GetErrorMessage maps to an empty string only stop the spinner, with no
		/// dialog.
		/// </summary>
		private void OnPurchaseFailure(PurchaseFailState failState)
		{
			Spinner.SetIsSpinning(false, _spinnerTarget);
			
			string errorMessage = GetErrorMessage(failState);
			if (!string.IsNullOrEmpty(errorMessage))
			{
				MessageBox.Show ("Purchase Failed", errorMessage, MessageBoxType.Confirm, "CONFIRM", "CANCEL");
			}
		}

		/// <summary>
		/// A deferred purchase only stops the spinner and shows nothing.
		/// </summary>
		private void OnPurchaseDeferred()
		{
			Spinner.SetIsSpinning(false, _spinnerTarget);
		}

		/// <summary>
		/// Unsubscribing the shared delegate here means each attractor triggers at most one
		/// refresh.
		/// </summary>
		private void OnParticleAttractorInitialParticleDeath(ParticleAttractor attractor)
		{
			CurrencyView.Refresh(tween: true);
			
			// No longer need our delegate if we spawned a new one.
			attractor.InitialParticleDeathEvent -= _attractorOnInitialParticleDeath;
		}

		/// <summary>
		/// If a store entry was purchased and has granted gold or paragon, this method will update the store entry prices to reflect new currency amounts
		/// </summary>
		private void OnCurrencyUpdated()
		{
			// Cache reference to profile data to save on some passes to PlayerCache
			ProfileData profileData = PlayerCache.UserData.Profile;
			// Also called at the end of Populate, so the price state is set every time the menu
			// opens.
			int paragon = profileData.Paragon;
			int gold = profileData.Gold;
			
			// Have each category go through its entries, verify their currency values and update them
			for (int i = 0; i < _storeCategoryViews.Count; i++)
			{
				_storeCategoryViews[i].OnCurrencyUpdated(paragon, gold);
			}
		}

        /// <summary>
        /// When a game is requested while the store is visible, the store scrolls the active menu
        /// over to Home.
        /// </summary>
        private void OnRequestingGameSignal()
        {
            if (_isVisible)
                _requestActiveMenuSignal.Fire(ScreenTransitionType.Scroll, ScreenId.Home);
        }
		
		/// <summary>
		/// Two states share the "not available" text. Any unlisted state returns an empty string,
		/// which OnPurchaseFailure takes as "show no dialog".
		/// </summary>
		private static string GetErrorMessage(PurchaseFailState failState)
		{
			switch (failState)
			{
				case PurchaseFailState.PurchasingServiceNotInitialized:
				case PurchaseFailState.InitializationError:
					return "Purchasing is currently not available, please try again later!";
				case PurchaseFailState.VerificationError:
					return "Purchase could not be verified, please restart the game to try again.";
				case PurchaseFailState.RedemptionError:
					return "Purchase could not be redeemed, please restart the game to try again.";
				default:
					return string.Empty;
			}
		}

		#endregion Private Methods
	}
}
