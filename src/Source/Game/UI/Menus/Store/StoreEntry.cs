using Source.Core;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.Util;
using SBM.DependencyInjection.Factories;
using SBM.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Store
{
    public class StoreEntry : MonoPoolable
    {
        private enum ColorSet
        {
            Common = 1,
            Rare = 2,
            Epic = 3,
            Legendary = 4,
            Blueprint = 5,
            Gold = 6,
            Paragon = 7
        }

        private enum PurchaseType
        {
            Paragon,
            Gold,
            Money
        }

        public StoreView StoreView { get; set; }

        public UIRenderable UIRenderable
        {
            get { return _uiRenderable; }
        }

        private int _bundleID;
        private GameObject _previewObject;

        private PurchaseType _purchaseType;
        private int _inGameCurrencyCost;
        private bool _isPurchasable;
        private EquippableVisualData _equippableVisualData;
        private MenuAvatarWeapon _menuAvatarWeapon;
        private bool _isBlueprint;

        private IVisualDataService _visualDataService;
        private ValidRenderArea _validRenderArea;

        private readonly AssetLoadedHandler<GameObject> _prefabLoadedHandler;
        private readonly AssetLoadedHandler<MenuAvatarWeapon> _weaponLoadedHandler;

        [SerializeField]
        private PressedButton _button;
        [SerializeField]
        private Transform _3DItemTransform;
        [SerializeField]
        private BountyBoxBadge _badgeVisualizer;
        [SerializeField]
        private TMP_Text _nameText;
        [SerializeField]
        private TMP_Text _subtitleText;
        [SerializeField]
        private TMP_Text _costText;
        [SerializeField]
        private Image _glowBackingImage;
        [SerializeField]
        private Image _costBackingImage;
        [SerializeField]
        private UIRenderable _uiRenderable;
        [SerializeField]
        private Image _currencyImage;

        /// <summary>
        /// The load callbacks are turned into delegates once here, so every load request and
        /// release reuses the same handler instance instead of allocating a new delegate per call.
        /// </summary>
        private StoreEntry()
        {
            _prefabLoadedHandler = OnAssetLoaded;
            _weaponLoadedHandler = OnWeaponAssetLoadedAndInstantiated;
        }

        protected override void Awake()
        {
            base.Awake();
            if (_button != null)
            {
                _button.onClick.AddListener(OnClicked);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_button != null)
            {
                // The listener is removed to mirror the one added in Awake.
                _button.onClick.RemoveListener(OnClicked);
            }

            _visualDataService = null;
        }

        public override void Create()
        {
            _active = true;
        }

        public override void Release()
        {
            // The asset is cleaned up before the bundle ID is reset, so the next Populate reloads,
            // even if it is given the same bundle.
            base.Release();
            CleanUpAsset();
            _bundleID = 0;
        }

        /// <summary>
        /// Call when the entry needs to be initialized with a new store bundle data.
        /// </summary>
        public void Populate(IVisualDataService visualDataService, IBadgeAtlas badgeAtlas,
            IDataService dataService, StoreBundleData bundle, ValidRenderArea validRenderArea)
        {
            _validRenderArea = validRenderArea;
            // The render area is stored before the same-bundle check, so a repeat call with an
            // unchanged bundle still updates the area that later loads read for stencil info.
            if (_bundleID == bundle.ID)
            {
                // already has given bundle
                return;
            }

            // A bundle ID of 0 marks an entry that is unpopulated or released, so there is no
            // loaded asset to clean up first.
            if (_bundleID != 0)
            {
                // previously populated instance, need to clean up loaded asset
                CleanUpAsset();
            }

            _visualDataService = visualDataService;

            // The ID must be stored before any load starts, because it is the value OnClicked
            // passes to StoreView.Purchase.
            _bundleID = bundle.ID;

            // StoreView must be assigned before Populate is called, since PopulateCost and
            // SetColors read sprites and colors from it.
            PopulateCost(bundle);

            // Need to check if store entry has item data to retrieve, this happens in two situations:
            //   - If the store bundle has an asset ID, all relevant data to the bundle will be located in the asset
            //   - Otherwise, the store bundle will have one item in it that is relevant to it
            if (bundle.AssetID != 0)
            {
                visualDataService.GetStoreItemAsset(bundle.AssetID, _prefabLoadedHandler);

                // For now, rely on name provided by bundle, as items in asset don't have names.
                // Not a permanent solution, as this means the bundle requires that a correct name to display be sent over.
                _nameText.text = bundle.Name;

                // Bundles with an asset take their name from the bundle. Only a single gold or
                // paragon item also sets the subtitle and color.
                if (bundle.Items.Count == 1)
                {
                    // because some bundles with assets still have reference to the item
                    // contained (gold in gold sacks, specifically), need to do check here
                    // to have proper sub title and color (since gold sacks are gold colored...)
                    StoreBundleItemData thisItemData = bundle.Items[0];
                    StoreBundleItemType itemType = (StoreBundleItemType)thisItemData.ItemTypeID;
                    if (itemType == StoreBundleItemType.InGameGold || itemType == StoreBundleItemType.InGameParagon)
                    {
                        PopulateAsCurrency(thisItemData, itemType);
                    }
                }
            }
            else if (bundle.Items.Count > 0)
            {
                // Grab item from bundle, populate according to item type
                StoreBundleItemData item = bundle.Items[0];
                int itemID = item.ItemID;
                switch ((StoreBundleItemType)item.ItemTypeID)
                {
                    case StoreBundleItemType.WeaponMod:
                        PopulateAsWeaponMod(visualDataService, dataService, itemID);
                        break;
                    case StoreBundleItemType.Blueprint:
                        PopulateAsWeaponBlueprint(visualDataService, dataService, itemID);
                        break;
                    case StoreBundleItemType.Perk:
                        PopulateAsPerk(visualDataService, dataService, itemID);
                        break;
                    case StoreBundleItemType.Avatar:
                        PopulateAsAvatar(visualDataService, dataService, itemID);
                        break;
                    case StoreBundleItemType.Badge:
                        PopulateAsBadge(badgeAtlas, dataService, itemID);
                        break;
                    case StoreBundleItemType.InGameGold:
                    case StoreBundleItemType.InGameParagon:
                        LogError(string.Format("{0} without {1} has item with type that doesn't have visual data!",
                            nameof(StoreBundleData), nameof(StoreBundleData.AssetID)));
                        break;
                    default:
                        LogError(string.Format("{0} without {1} has an item with invalid type!",
                            nameof(StoreBundleData), nameof(StoreBundleData.AssetID)));
                        break;
                }
            }
            else
            {
                LogError(string.Format("{0} does not have an {1} or any {2}!",
                    nameof(StoreBundleData), nameof(StoreBundleData.AssetID), nameof(StoreBundleData.Items)));
            }
        }

        /// <summary>
        /// Initializes and populates the store entry with weapon mod data
        /// </summary>
        private void PopulateAsWeaponMod(IVisualDataService visualDataService, IDataService dataService, int weaponID)
        {
            Weapon weapon = dataService.GetWeapon(weaponID);
            if (weapon != null)
            {
                WeaponType weaponType = dataService.GetWeaponType(weapon.WeaponTypeID);
                _nameText.text = weaponType != null ? weaponType.Name : string.Empty;
                _subtitleText.text = weapon.Name;
            }
            else
            {
                _nameText.text = string.Empty;
                _subtitleText.text = string.Empty;
            }

            // RarityID is cast straight to ColorSet, so rarities 1 to 4 map to Common through
            // Legendary. Any other value falls into the SetColors default case.
            SetColors(weapon != null ? (ColorSet)weapon.RarityID : ColorSet.Common);

            // CleanUpAsset passes this flag to ReleaseMenuWeapon, so it has to match what was
            // passed to LoadMenuWeapon just below.
            _isBlueprint = false;
            _equippableVisualData = visualDataService.GetWeapon(weaponID);
            visualDataService.LoadMenuWeapon(weaponID, false, _weaponLoadedHandler);
        }

        /// <summary>
        /// Initializes and populates the store entry with weapon type data
        /// </summary>
        private void PopulateAsWeaponBlueprint(IVisualDataService visualDataService, IDataService dataService, int weaponTypeID)
        {
            WeaponType weaponType = dataService.GetWeaponType(weaponTypeID);
            _nameText.text = weaponType != null ? weaponType.Name : string.Empty;
            _subtitleText.text = "BLUEPRINT";
            SetColors(ColorSet.Blueprint);

            _isBlueprint = true;
            _equippableVisualData = visualDataService.GetWeapon(weaponTypeID);
            visualDataService.LoadMenuWeapon(weaponTypeID, true, _weaponLoadedHandler);
        }

        /// <summary>
        /// Initializes and populates the store entry with perk data
        /// </summary>
        private void PopulateAsPerk(IVisualDataService visualDataService, IDataService dataService, int perkID)
        {
            Perk perk = dataService.GetPerk(perkID);
            _nameText.text = perk != null ? perk.Name : string.Empty;
            _subtitleText.text = "PERK";
            SetColors(perk != null ? (ColorSet)perk.RarityID : ColorSet.Common);

            // CleanUpAsset hands the perk back through ReleaseMenuWeapon with this flag and this
            // visual data. The loaded perk also arrives through the weapon handler and sets
            // _menuAvatarWeapon.
            _isBlueprint = true;
            _equippableVisualData = visualDataService.GetPerk(perkID);
            visualDataService.LoadMenuPerk(perkID, true, _weaponLoadedHandler);
        }

        /// <summary>
        /// Initializes and populates the store entry with avatar data
        /// </summary>
        private void PopulateAsAvatar(IVisualDataService visualDataService, IDataService dataService, int avatarID)
        {
            Source.Core.WebServices.Data.Avatar avatar = dataService.GetAvatar(avatarID);
            _nameText.text = avatar != null ? avatar.Name : string.Empty;
            _subtitleText.text = "AVATAR";
            SetColors(ColorSet.Paragon);

            // Avatars come through the prefab handler and never set _menuAvatarWeapon, so
            // CleanUpAsset destroys their instance instead of releasing it to the service.
            visualDataService.LoadAvatar(avatarID, AssetType.PrefabHighRes, _prefabLoadedHandler);
        }

        /// <summary>
        /// Initializes and populates the store entry with badge data
        /// </summary>
        private void PopulateAsBadge(IBadgeAtlas badgeAtlas, IDataService dataService, int badgeID)
        {
            Sprite badgeSprite = badgeAtlas.GetSprite(badgeID);
            if (badgeSprite != null)
            {
                Badge badge = dataService.GetBadge(badgeID);
                if (badge != null)
                {
                    SetColors((ColorSet)badge.RarityID);
                    _badgeVisualizer.Populate(badgeSprite, badge.RarityID);
                    _badgeVisualizer.gameObject.SetActive(true);

                    _nameText.text = badge.Name;
                    _subtitleText.text = "BADGE";
                }
                else
                {
                    SetColors(ColorSet.Common);
                    _subtitleText.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Initializes and populates the store entry with in game currency data.
        /// </summary>
        private void PopulateAsCurrency(StoreBundleItemData bundleItem, StoreBundleItemType itemType)
        {
            _subtitleText.text = bundleItem.Amount.ToString();
            if (itemType == StoreBundleItemType.InGameGold)
            {
                SetColors(ColorSet.Gold);
            }
            else if (itemType == StoreBundleItemType.InGameParagon)
            {
                SetColors(ColorSet.Paragon);
            }
            else
            {
                LogError(string.Format("{0} called with non-currency {1}: {2}",
                    nameof(PopulateAsCurrency), nameof(itemType), itemType));
            }
        }

        /// <summary>
        /// Takes the cost-related information in the bundle and sets the cost-related UI accordingly.
        /// </summary>
        private void PopulateCost(StoreBundleData bundle)
        {
            // NOTE: Currently, bundles can only have one kind of cost. Code may need to be adapted if this changes.

            if (bundle.PriceGold > 0)
            {
                _purchaseType = PurchaseType.Gold;
                _inGameCurrencyCost = bundle.PriceGold;
                _costText.text = _inGameCurrencyCost.ToString();
                _currencyImage.sprite = StoreView.GoldSprite;
                _currencyImage.gameObject.SetActive(true);
            }
            else if (bundle.PriceParagon > 0)
            {
                _purchaseType = PurchaseType.Paragon;
                _inGameCurrencyCost = bundle.PriceParagon;
                _costText.text = _inGameCurrencyCost.ToString();
                _currencyImage.sprite = StoreView.ParagonSprite;
                _currencyImage.gameObject.SetActive(true);
            }
            else
            {
                _purchaseType = PurchaseType.Money;
                // -1 marks a real-money bundle. OnCurrencyUpdated never compares it, because money
                // purchases are always marked purchasable.
                _inGameCurrencyCost = -1;
                _costText.text = "$" + bundle.PriceUSD;
                _currencyImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Takes a given color set enumerator and changes the UI to match it.
        /// </summary>
        private void SetColors(ColorSet colorSet)
        {
            CustomColors colors = StoreView.CustomColors;

            StoreEntryPalette entryPalette;

            switch (colorSet)
            {
                case ColorSet.Common:
                    _glowBackingImage.sprite = StoreView.GlowBackingCommon;
                    entryPalette = colors.StoreEntryCommon;
                    break;
                case ColorSet.Rare:
                    _glowBackingImage.sprite = StoreView.GlowBackingRare;
                    entryPalette = colors.StoreEntryRare;
                    break;
                case ColorSet.Epic:
                    _glowBackingImage.sprite = StoreView.GlowBackingEpic;
                    entryPalette = colors.StoreEntryEpic;
                    break;
                case ColorSet.Legendary:
                    _glowBackingImage.sprite = StoreView.GlowBackingLegendary;
                    entryPalette = colors.StoreEntryLegendary;
                    break;
                case ColorSet.Blueprint:
                    _glowBackingImage.sprite = StoreView.GlowBackingBlueprint;
                    entryPalette = colors.StoreEntryBlueprint;
                    break;
                case ColorSet.Gold:
                    _glowBackingImage.sprite = StoreView.GlowBackingGold;
                    entryPalette = colors.StoreEntryGold;
                    break;
                case ColorSet.Paragon:
                    _glowBackingImage.sprite = StoreView.GlowBackingParagon;
                    entryPalette = colors.StoreEntryParagon;
                    break;
                // Unknown values get the Common palette but leave the glow sprite as it was from
                // the previous population.
                default:
                    entryPalette = colors.StoreEntryCommon;
                    LogError(string.Format("{0} called with invalid {1}: {2}!",
                        nameof(SetColors), nameof(colorSet), colorSet));
                    break;
            }

            _subtitleText.color = entryPalette.TextColor;
            _costBackingImage.color = entryPalette.BackingColor;
        }

        /// <summary>
        /// Collects preview object, sets it's transform up properly, and makes sure it can render in this scene.
        /// </summary>
        private void Prepare3DDisplayObject()
        {
            // The layer is set on the whole hierarchy so that child meshes also render on the 3D
            // UI layer.
            _previewObject.SetLayerRecursively(LayerMaskIDs.ThreeDUI);
            Transform previewObjectTransform = _previewObject.transform;
            // Reparenting keeps the world transform, so the local position and scale are reset
            // afterwards to place the object exactly at the item anchor. For example, a weapon
            // loaded at world position (5, 0, 0) ends up at (0, 0, 0) relative to
            // _3DItemTransform.
            previewObjectTransform.parent = _3DItemTransform;
            previewObjectTransform.localPosition = Vector3.zero;
            previewObjectTransform.localScale = Vector3.one;

            // The stencil comes from the render area given at Populate time, which limits the 3D
            // preview to the visible part of the store.
            _uiRenderable.SetStencilInfo(_validRenderArea.RenderStencilInfo);
        }

        /// <summary>
        /// Cleans up any lingering game object references and releases from asset manager.
        /// </summary>
        private void CleanUpAsset()
        {
            // Pooled weapon and perk instances go back to the visual data service with the same
            // data and flag used to load them. Everything else was instantiated here and is
            // destroyed directly.
            if (_menuAvatarWeapon != null)
            {
                _visualDataService.ReleaseMenuWeapon(_menuAvatarWeapon, _equippableVisualData, _isBlueprint);
            }
            else
            {
                _badgeVisualizer.gameObject.SetActive(false);
                Destroy(_previewObject);
            }

            // Both references are cleared so that a later cleanup or Set3DElementActive call does
            // not touch an object that has already been released.
            _menuAvatarWeapon = null;
            _previewObject = null;
        }

        /// <summary>
        /// Sets the _preview object's state to the provided.
        /// </summary>
        public void Set3DElementActive(bool newActive)
        {
            // This does nothing until the asynchronous load has delivered a preview object.
            if (_previewObject != null)
            {
                _previewObject.SetActive(newActive);
            }
        }

        /// <summary>
        /// Called when the StoreView is notified that the player has updated their coin and paragon values.
        /// Validates to see if the player can purchase this item or not.
        /// </summary>
        public void OnCurrencyUpdated(int paragon, int gold)
        {
            // _purchaseType defaults to Paragon, so until PopulateCost and this method have both
            // run, the entry is treated as an unaffordable paragon item.
            if (_purchaseType == PurchaseType.Paragon)
            {
                _isPurchasable = paragon >= _inGameCurrencyCost;
            }
            else if (_purchaseType == PurchaseType.Gold)
            {
                _isPurchasable = gold >= _inGameCurrencyCost;
            }
            else
            {
                _isPurchasable = true;
            }

            // Unaffordable costs are shown in the red mod-stat color. Affordable ones are shown in
            // white.
            _costText.color = _isPurchasable ? Color.white : StoreView.CustomColors.RedModStat;
        }

        /// <summary>
        /// Handles the event when user clicks the store entry.
        /// </summary>
        private void OnClicked()
        {
            // _isPurchasable starts false, so clicks before the first currency update open the
            // can't-afford dialog.
            if (_isPurchasable)
            {
                StoreView.Purchase(_bundleID);
            }
            else
            {
                // True selects the paragon variant of the dialog and false selects the gold one.
                // Money bundles never reach this branch.
                StoreView.DisplayCantAffordDialog(_purchaseType == PurchaseType.Paragon);
            }
        }

        /// <summary>
        /// Handles the callback when a prefab for display is loaded.
        /// Instantiates the prefab, prepares it for display.
        /// </summary>
        private void OnAssetLoaded(GameObject prefab)
        {
            _previewObject = GameObject.Instantiate(prefab);
            Prepare3DDisplayObject();
        }

        /// <summary>
        /// Handles the callback when a weapon for display is loaded.
        /// Gets the weapon component off for easy releasing, then Prepares
        /// </summary>
        private void OnWeaponAssetLoadedAndInstantiated(MenuAvatarWeapon weapon)
        {
            _menuAvatarWeapon = weapon;
            // The animator is turned off so the weapon preview stays still inside the store entry.
            _menuAvatarWeapon.Animator.enabled = false;
            // The weapon's own GameObject becomes the preview, so Set3DElementActive and
            // Prepare3DDisplayObject act on the pooled instance itself.
            _previewObject = weapon.gameObject;
            Prepare3DDisplayObject();
        }
    }

    public sealed class StoreEntryFactory : MonoFactory<StoreEntry>
    {
        /// <summary>
        /// The pool starts with 10 entries unless a different size is passed.
        /// </summary>
        public StoreEntryFactory(StoreEntry prefab, int initialSize = 10)
            : base (prefab, initialSize) { }
    }
}
