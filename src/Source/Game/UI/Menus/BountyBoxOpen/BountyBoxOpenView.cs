/*
 * Shows the reward from an opened bounty box. When the menu becomes active it spawns the box
 * model, tinted by rarity. Then, based on the reward type in the injected open context, it adds a
 * weapon, blueprint or badge card, plus either a 3D weapon or perk model or a badge. Spawned
 * animators go into the shared animation link's slots (0 box, 1 model or badge, 2 card) so one
 * sequence can play them together, and dragging rotates the loaded model. Transitioning out
 * releases the model and destroys every spawned object, while the collect button either pops back
 * or routes to the blueprint-complete screen.
 */
using System;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using Source.Core.ResourceServices;
using SBM.DependencyInjection;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxOpenView : MenuView, ISelectionEntry, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Hashes are computed once so animator calls avoid hashing the parameter strings each time
        /// the menu opens.
        /// </summary>
        private static readonly int PlayParam = Animator.StringToHash("Play");
        private static readonly int RarityParam = Animator.StringToHash("Rarity");


        [Header("Prefabs")]
        [SerializeField] private Animator _bountyBoxPrefab;
        [SerializeField] private BountyBoxBadge _badgePrefab;
        [SerializeField] private BountyBoxBadgeCard _badgeCardPrefab;
        [SerializeField] private BountyBoxBlueprintCard _blueprintCardPrefab;
        [SerializeField] private BountyBoxWeaponCard _weaponCardPrefab;

        [Header("Animation")]
        [SerializeField] private Animator _animator;
        [SerializeField] private AE_PlayAnimation _animationLink;

        [Header("Locators")]
        [SerializeField] private Transform _bountyBoxLocator;
        [SerializeField] private Transform _weaponLocator;
        [SerializeField] private Transform _cardLocator;
        [SerializeField] private Transform _badgeLocator;

        [Header("Navigation")]
        [SerializeField] private PressedButton _collectButton;

        private IResourceService _resourceService;
        private IVisualDataService _visualDataService;
        private IBadgeAtlas _badgeAtlas;
        private IDataService _dataService;
        private IBountyOpenContext _bountyOpenContext;
        private IBlueprintCompleteContext _blueprintCompleteContext;

        /// <summary>
        /// Runtime instances created in OnMenuActive and its helpers; each is destroyed and nulled
        /// in OnMenuTransitionOut so the next activation starts empty.
        /// </summary>
        private Animator _bountyBox;
        private BountyBoxBadgeCard _badgeCard;
        private BountyBoxBlueprintCard _blueprintCard;
        private BountyBoxWeaponCard _weaponCard;
        private BountyBoxBadge _badge;
        /// <summary>
        /// Visual data for the loaded weapon or perk, kept so the same data can be passed back when
        /// the model is released.
        /// </summary>
        private EquippableVisualData _equippableVisualData;

        private MenuAvatarWeapon _menuAvatarWeapon;

        /// <summary>
        /// True when the opened blueprint brings its collected count exactly up to the required
        /// count; cleared on each activation and read by OnCollected.
        /// </summary>
        private bool _openBlueprintBountyComplete;

        [Inject] private IDataService DataService { set { _dataService = value; } }
        [Inject] private IResourceService ResourceService { set { _resourceService = value; } }
        [Inject] private IVisualDataService VisualDataService { set { _visualDataService = value; } }
        [Inject] private IBadgeAtlas BadgeAtlas { set { _badgeAtlas = value; } }
        [Inject] private IBountyOpenContext BountyOpenContext { set { _bountyOpenContext = value; } }
        [Inject] private IBlueprintCompleteContext BlueprintCompleteContext { set { _blueprintCompleteContext = value; } }

        #region ISelectionEntry interface

        /// <summary>
        /// Set only between OnBeginDrag and OnEndDrag, so drag moves that did not begin on this
        /// view are ignored.
        /// </summary>
        private bool _dragging;
        public bool Dragging { get { return _dragging; } }

        /// <summary>
        /// This view always reports itself as maximized; it has no collapsed state.
        /// </summary>
        public bool IsMaximized { get { return true; } }

        #endregion

        /// <summary>
        /// The click listener added here is removed in OnDestroy. Missing serialized references are
        /// logged rather than thrown, so the menu still opens.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollected);
            }

            if (_bountyBoxPrefab == null)
            {
                LogError("_bountyBoxPrefab is null!");
            }

            if (_badgePrefab == null)
            {
                LogError("_badgePrefab is null!");
            }

            if (_badgeCardPrefab == null)
            {
                LogError("_badgeCardPrefab is null!");
            }

            if (_blueprintCardPrefab == null)
            {
                LogError("_blueprintCardPrefab is null!");
            }

            if (_weaponCardPrefab == null)
            {
                LogError("_weaponCardPrefab is null!");
            }

            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_animationLink == null)
            {
                LogError("_animationLink is null!");
            }

            if (_bountyBoxLocator == null)
            {
                LogError("_bountyBoxLocator is null!");
            }

            if (_weaponLocator == null)
            {
                LogError("_weaponLocator is null!");
            }

            if (_cardLocator == null)
            {
                LogError("_cardLocator is null!");
            }

            if (_badgeLocator == null)
            {
                LogError("_badgeLocator is null!");
            }

            if (_collectButton == null)
            {
                LogError("_collectButton is null!");
            }
        }

        /// <summary>
        /// Checks the injected services at initialization; like Awake it only logs missing ones and
        /// carries on.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_dataService == null)
            {
                LogError("_dataService is null!");
            }

            if (_resourceService == null)
            {
                LogError("_resourceService is null!");
            }

            if (_visualDataService == null)
            {
                LogError("_visualDataService is null!");
            }

            if (_badgeAtlas == null)
            {
                LogError("_badgeAtlas is null!");
            }

            if (_bountyOpenContext == null)
            {
                LogError("_bountyOpenContext is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_collectButton != null)
            {
                _collectButton.onClick.RemoveListener(OnCollected);
            }

            _dataService = null;
            _resourceService = null;
            _visualDataService = null;
            _badgeAtlas = null;
            _bountyOpenContext = null;
        }

        /// <summary>
        /// Runs each time the menu becomes active: restarts the intro animation, spawns the box,
        /// then dispatches on the reward type. The completion flag is cleared first so an earlier
        /// opening cannot send the collect button to the blueprint-complete screen.
        /// </summary>
        protected override void OnMenuActive()
        {
            _openBlueprintBountyComplete = false;

            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }

            if (_bountyBoxPrefab != null && _bountyBoxLocator != null)
            {
                _bountyBox = Instantiate(_bountyBoxPrefab, _bountyBoxLocator);
                _bountyBoxLocator.gameObject.SetActive(true);
                // The animator's rarity float is the enum's integer value minus one; for example a
                // rarity whose value is 3 drives the blend value 2.
                _bountyBox.SetFloat(RarityParam, ((int)_bountyOpenContext.BoxRarity) - 1);

                if (_animationLink != null)
                {
                    // Slot 0 of the animation link drives the box; slots 1 and 2 are filled by the
                    // reward setup below and by OnModelLoaded.
                    _animationLink.Animator[0] = _bountyBox;
                }
            }

            switch (_bountyOpenContext.RewardType)
            {
                case BountyRewardType.Mod:
                    SetWeaponMod(_bountyOpenContext.RewardID);
                    break;

                case BountyRewardType.WeaponBlueprint:
                    SetWeaponBlueprint(_bountyOpenContext.RewardID);
                    break;

                case BountyRewardType.PerkBlueprint:
                    SetPerkBlueprint(_bountyOpenContext.RewardID);
                    break;

                case BountyRewardType.Badge:
                    SetBadge(_bountyOpenContext.RewardID, _bountyOpenContext.BoxRarity);
                    break;

                default:
                    LogError("Unsupported BountyRewardType: " + _bountyOpenContext.RewardType);
                    break;
            }
        }

        /// <summary>
        /// Releases the menu model through the same service that loaded it, passing the blueprint
        /// flag for weapon blueprints. It then destroys each spawned object and clears all three
        /// animation link slots so none point at destroyed animators.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            bool isBlueprint = (_bountyOpenContext.RewardType == BountyRewardType.WeaponBlueprint);

            if (_visualDataService != null)
            {
                _visualDataService.ReleaseMenuWeapon(_menuAvatarWeapon, _equippableVisualData, isBlueprint);
            }

            _menuAvatarWeapon = null;
            _equippableVisualData = null;

            if (_badgeCard != null)
            {
                Destroy(_badgeCard.gameObject);
                _badgeCard = null;
            }

            if (_blueprintCard != null)
            {
                Destroy(_blueprintCard.gameObject);
                _blueprintCard = null;
            }
            
            if (_weaponCard != null)
            {
                Destroy(_weaponCard.gameObject);
                _weaponCard = null;
            }

            if (_badge != null)
            {
                Destroy(_badge.gameObject);
                _badge = null;
            }

            if (_bountyBox != null)
            {
                Destroy(_bountyBox.gameObject);
                _bountyBox = null;
            }

            if (_animationLink != null)
            {
                _animationLink.Animator[0] = null;
                _animationLink.Animator[1] = null;
                _animationLink.Animator[2] = null;
            }
        }

        /// <summary>
        /// Shows a mod reward: the card shows the weapon looked up by ID, and the same weapon is
        /// loaded as a regular, non-blueprint model.
        /// </summary>
        private void SetWeaponMod(int weaponID)
        {
            if (_weaponCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                Weapon weapon = _dataService.GetWeapon(weaponID);


                _weaponCard = Instantiate(_weaponCardPrefab, _cardLocator);
                _weaponCard.Populate(weapon);

                if (_weaponCard != null)
                {
                    _animationLink.Animator[2] = _weaponCard.Animator;
                }

                LoadWeapon(weapon, false);
            }
        }

        /// <summary>
        /// Shows a weapon blueprint: the card shows progress toward the weapon type, and the type's
        /// base weapon is loaded as a blueprint model.
        /// </summary>
        private void SetWeaponBlueprint(int weaponTypeID)
        {
            if (_blueprintCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                WeaponType weaponType = _dataService.GetWeaponType(weaponTypeID);

                if (weaponType != null)
                {
                    int collectedCount = _bountyOpenContext.BlueprintsCollected;
                    int neededCount = weaponType.BlueprintsNeeded;

                    // Equality, not at-least: with 10 needed, 10 collected sets the flag while 9
                    // or 11 do not.
                    _openBlueprintBountyComplete = (collectedCount == neededCount);

                    _blueprintCard = Instantiate(_blueprintCardPrefab, _cardLocator);
                    _blueprintCard.Populate(weaponType, collectedCount, neededCount);

                    if (_blueprintCard != null)
                    {
                        _animationLink.Animator[2] = _blueprintCard.Animator;
                    }

                    LoadWeapon(_dataService.GetBaseWeapon(weaponType.ID), true);
                }
            }
        }

        /// <summary>
        /// Perk counterpart of SetWeaponBlueprint; the perk's model is loaded through LoadPerk
        /// instead of as a weapon.
        /// </summary>
        private void SetPerkBlueprint(int perkID)
        {
            if (_blueprintCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                Perk perk = _dataService.GetPerk(perkID);

                if(perk != null)
                {
                    int collectedCount = _bountyOpenContext.BlueprintsCollected;
                    int neededCount = perk.BlueprintsNeeded;

                    _openBlueprintBountyComplete = (collectedCount == neededCount);

                    _blueprintCard = Instantiate(_blueprintCardPrefab, _cardLocator);
                    _blueprintCard.Populate(perk, collectedCount, neededCount);

                    if (_blueprintCard != null)
                    {
                        _animationLink.Animator[2] = _blueprintCard.Animator;
                    }

                    LoadPerk(perk);
                }
            }
        }

        /// <summary>
        /// Badges load no 3D model. Instead the same atlas sprite feeds both the card and a
        /// separate badge object, which takes slot 1 of the animation link in place of a model.
        /// </summary>
        private void SetBadge(int badgeID, BountyRarity rarity)
        {
            if (_dataService != null)
            {
                Badge badge = _dataService.GetBadge(badgeID);
                if (badge != null && _badgePrefab != null && _badgeCardPrefab != null)
                {
                    Sprite badgeSprite = _badgeAtlas.GetSprite(badge.Asset);

                    _badgeCard = Instantiate(_badgeCardPrefab, _cardLocator);
                    _badgeCard.Populate(badge, badgeSprite, rarity);
                    _animationLink.Animator[2] = _badgeCard.Animator;

                    _badge = Instantiate(_badgePrefab, _badgeLocator);
                    _badge.Populate(badgeSprite, (int)rarity);
                    _animationLink.Animator[1] = _badge.Animator;
                }
            }
        }

        /// <summary>
        /// Stores the visual data before loading so OnMenuTransitionOut can hand it back; the
        /// loaded model arrives through OnModelLoaded.
        /// </summary>
        private void LoadWeapon(Weapon weapon, bool isBlueprint)
        {
            if (_visualDataService != null && weapon != null)
            {
                _equippableVisualData = _visualDataService.GetWeapon(weapon.ID);
                _visualDataService.LoadMenuWeapon(weapon, _equippableVisualData, isBlueprint, OnModelLoaded);
            }
        }

        private void LoadPerk(Perk perk)
        {
            if (_visualDataService != null && perk != null)
            {
                _equippableVisualData = _visualDataService.GetPerk(perk.ID);
                _visualDataService.LoadMenuPerk(perk, _equippableVisualData, true, OnModelLoaded);
            }
        }

        /// <summary>
        /// Pops this screen. When the flag is set, the blueprint-complete context receives the
        /// reward type and ID before the signal fires so that screen can show the same reward.
        /// </summary>
        private void OnCollected()
        {
            if (_requestActiveMenuSignal != null)
            {
                // If player opened a blueprint with this bounty which completed it, show the blueprint complete screen
                if (_openBlueprintBountyComplete && 
                    _blueprintCompleteContext != null &&
                    _bountyOpenContext != null)
                {
                    _blueprintCompleteContext.RewardType = _bountyOpenContext.RewardType;
                    _blueprintCompleteContext.RewardID = _bountyOpenContext.RewardID;
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.BlueprintComplete);
                }
                else
                {
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back);
                }
            }
        }

        /// <summary>
        /// Callback from the visual data service. The model is parented to the weapon locator
        /// without keeping its world position and then reset, and its animator takes slot 1 so it
        /// plays with the rest of the opening.
        /// </summary>
        private void OnModelLoaded(MenuAvatarWeapon menuAvatarWeapon)
        {
            this._menuAvatarWeapon = menuAvatarWeapon;

            if (_menuAvatarWeapon != null && _weaponLocator != null)
            {
                _menuAvatarWeapon.Transform.SetParent(_weaponLocator, false);
                _menuAvatarWeapon.Transform.Reset();

                if (_animationLink != null)
                {
                    _animationLink.Animator[1] = _menuAvatarWeapon.Animator;
                }
            }
        }

        #region IDragHandler

        /// <summary>
        /// Rotation starts from the pointer position; if no model has loaded yet the drag is still
        /// tracked but nothing rotates.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;

            if (_menuAvatarWeapon != null)
            {
                _menuAvatarWeapon.BeginVisualRotation(eventData.position);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragging && _menuAvatarWeapon != null)
            {
                _menuAvatarWeapon.DragVisualRotation(eventData.position);
            }
        }

        /// <summary>
        /// The flag is cleared even when no model exists, so the next drag starts fresh.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging && _menuAvatarWeapon != null)
            {
                _menuAvatarWeapon.EndVisalRotation();
            }

            _dragging = false;
        }

        #endregion

        public void HookScrollDrag(Action<PointerEventData> cacheOnBeginDrag, Action<PointerEventData> cacheOnDrag, Action<PointerEventData> cacheOnEndDrag)
        {
        }

        public void SetMaximized(bool maximized)
        {
        }

        public void ForceMaximized()
        {
        }
    }
}
