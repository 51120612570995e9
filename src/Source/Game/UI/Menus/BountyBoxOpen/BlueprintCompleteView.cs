/*
 * Shows the reward screen for a completed weapon or perk blueprint, based on the injected context.
 * The mod and perk sidebars are instantiated once in Awake under a shared locator. Their
 * EquipSelected event pops this menu. When the menu becomes active, the reward type picks a path:
 * a weapon loads its base data, 3D model and mod sidebar, and a perk loads its data, model and
 * perk sidebar; both then fire the Play trigger. The loaded model is parented to the weapon
 * locator, linked to the animation event component and registered as a 3D element. Registered
 * elements are destroyed on transition out, and OnDestroy releases the model through the visual
 * data service.
 */
using SBM.DependencyInjection;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BlueprintCompleteView : MenuView
    {
        private const string NewWeaponText = "NEW WEAPON";
        private const string NewPerkText = "NEW PERK";
        
        /// <summary>
        /// The animator parameter hash is computed once and shared by all instances.
        /// </summary>
        private static readonly int PlayParam = Animator.StringToHash("Play");
        
        [SerializeField]
        private TMP_Text _titleText;

        [SerializeField]
        private TMP_Text _titleFadeText;
        
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AE_PlayAnimation _animationLink;
        
        [SerializeField]
        private Transform _weaponLocator;
        
        [SerializeField]
        private ModSidebarView _modSidebarPrefab;
        
        [SerializeField]
        private PerkSidebarView _perkSidebarPrefab;
        
        [SerializeField]
        private Transform _sidebarLocator;

        /// <summary>
        /// These fields are filled through the write-only injected properties below.
        /// </summary>
        private IVisualDataService _visualDataService;
        private IDataService _dataService;

        private IBlueprintCompleteContext _blueprintCompleteContext;
        private EquippableVisualData _equippableVisualData;
        private MenuAvatarWeapon _menuAvatarWeapon;
        private ModSidebarView _modSidebarView;
        private PerkSidebarView _perkSidebarView;

        [Inject]
        private IDataService DataService
        {
            set { _dataService = value; }
        }

        [Inject]
        private IVisualDataService VisualDataService
        {
            set { _visualDataService = value; }
        }

        [Inject]
        private IBlueprintCompleteContext BlueprintCompleteContext
        {
            set { _blueprintCompleteContext = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Missing references are logged but do not stop setup; each sidebar is created only
            // when both its prefab and the locator exist.
            if(_modSidebarPrefab == null)
                LogError($"{nameof(_modSidebarPrefab)} is null!");
            if(_perkSidebarPrefab == null)
                LogError($"{nameof(_perkSidebarPrefab)} is null!");
            if (_sidebarLocator == null)
                LogError($"{nameof(_sidebarLocator)} is null!");

            if (_modSidebarPrefab != null && _sidebarLocator != null)
            {
                _modSidebarView = Instantiate(_modSidebarPrefab, _sidebarLocator);
                _modSidebarView.EquipSelected += OnCollected;
                // Only the mod sidebar is switched into its collectable mode.
                _modSidebarView.SetCollectable();
            }
            if (_perkSidebarPrefab != null && _sidebarLocator != null)
            {
                _perkSidebarView = Instantiate(_perkSidebarPrefab, _sidebarLocator);
                _perkSidebarView.EquipSelected += OnCollected;
            }
        }

        protected override void OnMenuActive()
        {
            // Without a context the screen leaves its title and content unchanged.
            if (_blueprintCompleteContext != null)
            {
                BountyRewardType rewardType = _blueprintCompleteContext.RewardType;
                switch (rewardType)
                {
                    case BountyRewardType.WeaponBlueprint:
                        _titleText.text = NewWeaponText;
                        _titleFadeText.text = NewWeaponText;
                        SetWeapon(_blueprintCompleteContext.RewardID);
                        break;
                    case BountyRewardType.PerkBlueprint:
                        _titleText.text = NewPerkText;
                        _titleFadeText.text = NewPerkText;
                        SetPerk(_blueprintCompleteContext.RewardID);
                        break;
                    // Reward types other than the two blueprint kinds only log an error.
                    default:
                        LogError($"Unsupported BountyRewardType: " + rewardType);
                        break;
                }
            }
        }
        
        protected override void OnMenuTransitionOut()
        {
            // Removes the model that OnModelLoaded registered.
            DestroyAllRegistered3dElements();
        } 

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_modSidebarView != null)
            {
                _modSidebarView.EquipSelected -= OnCollected;
            }
            if (_perkSidebarView != null)
            {
                _perkSidebarView.EquipSelected -= OnCollected;
            }

            if (_visualDataService != null)
            {
                // Releases the last loaded model and its visual data, using the same true flag
                // that was passed when loading.
                _visualDataService.ReleaseMenuWeapon(_menuAvatarWeapon, _equippableVisualData, true);
            }
        }

        private void SetWeapon(int weaponTypeID)
        {
            // The reward ID is used as a weapon type ID to look up the base weapon.
            Weapon weapon = _dataService.GetBaseWeapon(weaponTypeID);
            LoadWeaponAsset(weapon);

            if (_modSidebarView != null)
            {
                // Only one sidebar is shown at a time: the weapon path shows the mod sidebar and
                // hides the perk one.
                _modSidebarView.gameObject.SetActive(true);
                _perkSidebarView.gameObject.SetActive(false);
                _modSidebarView.SetWeapon(weapon);
                _modSidebarView.Display(true);
                _modSidebarView.SetWeaponOwnedState(true);
            }
            
            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
        }

        private void SetPerk(int perkID)
        {
            Perk perk = _dataService.GetPerk(perkID);
            LoadPerkAsset(perk);

            if (_perkSidebarView != null)
            {
                _perkSidebarView.gameObject.SetActive(true);
                // The perk path is the mirror case: it shows the perk sidebar and hides the mod
                // sidebar.
                _modSidebarView.gameObject.SetActive(false);
                _perkSidebarView.SetPerk(perk);
            }
            
            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
        }

        /// <summary>
        /// Keeps the visual data in a field so OnDestroy can release it with the model;
        /// OnModelLoaded receives the model when the service delivers it.
        /// </summary>
        private void LoadWeaponAsset(Weapon weapon)
        {
            if(_visualDataService != null && weapon != null)
            {
                _equippableVisualData = _visualDataService.GetWeapon(weapon.ID);
                _visualDataService.LoadMenuWeapon(weapon, _equippableVisualData, true, OnModelLoaded);
            }
        }
        
        /// <summary>
        /// Perks go through the same OnModelLoaded callback and are stored in the same fields as
        /// weapons.
        /// </summary>
        private void LoadPerkAsset(Perk perk)
        {
            if(_visualDataService != null && perk != null)
            {
                _equippableVisualData = _visualDataService.GetPerk(perk.ID);
                _visualDataService.LoadMenuPerk(perk, _equippableVisualData, true, OnModelLoaded);
            }
        }
        
        /// <summary>
        /// Keeps the delivered model for release, then parents it under the locator with local
        /// values kept before resetting its transform.
        /// </summary>
        private void OnModelLoaded(MenuAvatarWeapon menuAvatarWeapon)
        {
            _menuAvatarWeapon = menuAvatarWeapon;

            if (_menuAvatarWeapon != null && _weaponLocator != null)
            {
                _menuAvatarWeapon.Transform.SetParent(_weaponLocator, false);
                _menuAvatarWeapon.Transform.Reset();

                if (_animationLink != null)
                {
                    // Links the model's animator into the first slot of the animation link, so
                    // that component drives the model.
                    _animationLink.Animator[0] = _menuAvatarWeapon.Animator;
                }

                // Registering the model is what lets DestroyAllRegistered3dElements remove it on
                // transition out.
                Register3DElement(_menuAvatarWeapon.gameObject);
            }
        }
        
        private void OnCollected()
        {
            // When the signal is unset, the null-conditional call does nothing and the menu stays
            // open.
            _requestActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Back);
        }
    }
}
