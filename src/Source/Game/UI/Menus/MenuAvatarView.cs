/*
 * Shows the player's avatar in menus, loads its weapon from an asset bundle and plays the warp-in,
 * landing, takeoff and armory animations. LoadWeapon starts the weapon load: InternalLoadWeapon
 * fetches the prefab and material, attaches the weapon to a hand bone and sets _geoLoaded. The
 * animation methods check _geoLoaded together with _readyToAnimate, which WarpIn and Land set. The
 * landing trigger therefore fires once both have happened, whichever comes first. OnDestroy
 * returns the loaded weapon assets to the resource service.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using SBM.Utility;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.View;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Object = UnityEngine.Object;

namespace Source.Game.UI.Menus
{
    public sealed class MenuAvatarView : MenuModelView, IInitialize
    {
        private MenuAvatarWeapon _menuPawnWeapon;
        private WeaponVisualData _weaponVisualData;
        private IResourceService _resourceService;

        private Weapon _weapon;
        /// <summary>
        /// Set only by WarpIn or Land, so the weapon load alone never starts an animation.
        /// </summary>
        private bool _readyToAnimate;
        private bool _geoLoaded;

        private Material _weaponMaterial;

        [SerializeField] private Animator _effectAnimator;
        [SerializeField] private PawnBones _playerBones;
        [SerializeField] private Renderer _headRenderer;
        [SerializeField] private MenuIK _menuIK;
        [SerializeField] private Renderer _jetpackRenderer;
        [SerializeField] private HRListPlacement _avatarPlacement;
        [SerializeField] private Animator _animator;

        private static readonly int LoadingAvatarHash = Animator.StringToHash("Loading");

        private static readonly int ArmoryIdleHash = Animator.StringToHash("Armory");
        private static readonly int HomeLandingHash = Animator.StringToHash("Land");
        private static readonly int HomeTakeoffHash = Animator.StringToHash("Takeoff");

        [Inject]
        public IResourceService ResourceService { set => _resourceService = value; }

        public Renderer HeadRenderer => _headRenderer;
        public Renderer JetpackRenderer => _jetpackRenderer;

        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake, so this value replaces whatever the base class set during its
            // own Awake.
            _resetAnchorRotation = false;

            // Missing references are only logged and Awake goes on, so later calls must still
            // check for null where they can.
            if (_effectAnimator == null)
            {
                LogError("No effect animator reference set! GameObject: {0}", name);
            }

            if (_playerBones == null)
            {
                LogError("Reference to the PlayerBones is null! GameObject: {0}", name);
            }

            if (_animator == null)
            {
                LogError("Animator reference not set! GameObject: {0}", name);
            }
        }

        public void Initialize()
        {
            if (_resourceService == null)
            {
                LogError("Resource service is invalid!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Nothing was loaded if LoadWeapon never got valid data, so there is nothing to
            // release.
            if (_weaponVisualData != null)
            {
                _resourceService?.ReleaseAsset(_weaponVisualData.MenuPrefab, _menuPawnWeapon);
                _resourceService?.ReleaseAsset(_weaponVisualData.MaterialHighResIBL, _weaponMaterial);
            }

            _resourceService = null;
            _weaponMaterial = null;
        }

        public IEnumerator LoadWeapon(Weapon data, WeaponVisualData visualData)
        {
            // If the weapon data, the visual data or the bone set is missing, the coroutine only
            // logs and ends without loading. The null-conditional access keeps the log from
            // throwing when data itself is null.
            if (data != null && _playerBones != null && visualData != null)
            {
                _weapon = data;
                _weaponVisualData = visualData;

                yield return StartCoroutine(InternalLoadWeapon());
            }
            else
            {
                LogError("Unable to find in game asset! Name: {0} ID: {1}", data?.Name, data?.ID);
            }
        }

        private IEnumerator InternalLoadWeapon()
        {
            // Load asset
            AssetBundleLoadAsyncOperation<GameObject> prefabOperation = _resourceService.GetAsset<GameObject>(_weaponVisualData.AssetBundleName, _weaponVisualData.MenuPrefab);
            // Both loads are requested before either is awaited, so they can run at the same time.
            AssetBundleLoadAsyncOperation<Material> materialOperation = _resourceService.GetAsset<Material>(_weaponVisualData.AssetBundleName, _weaponVisualData.MaterialHighResIBL);

            yield return prefabOperation;
            yield return materialOperation;

            _resourceService.CacheAsset(_weaponVisualData.MenuPrefab, prefabOperation.Asset);
            _resourceService.CacheAsset(_weaponVisualData.MaterialHighResIBL, materialOperation.Asset);

            // Primary weapons and weapons with StanceID 2 attach to Prop1; every other weapon
            // attaches to Prop2.
            Transform bone = (_weapon.WeaponType.IsPrimary || _weapon.WeaponType.StanceID == 2) ? _playerBones.Prop1 : _playerBones.Prop2;
            GameObject menuWeaponPrefab = Instantiate(prefabOperation.Asset, bone);

            materialOperation.Asset.DisableKeyword("_");
            materialOperation.Asset.EnableKeyword("_NORMALMAP");

            // The weapon gets its own copy of the loaded material, so the keyword changes below
            // apply to this instance only.
            _weaponMaterial = Instantiate(materialOperation.Asset);
            _weaponMaterial.DisableKeyword("_");
            _weaponMaterial.EnableKeyword("_NORMALMAP");

            string[] keyWords = _weaponMaterial.shaderKeywords;

            // Leaves _NORMALMAP as the only keyword in the copy that is still enabled. For
            // example, a copy with _NORMALMAP and one other keyword keeps _NORMALMAP and loses the
            // other.
            foreach (string keyWord in keyWords)
            {
                if (keyWord == "_NORMALMAP")
                {
                    _weaponMaterial.EnableKeyword(keyWord);
                }
                else
                {
                    _weaponMaterial.DisableKeyword(keyWord);
                }
            }

            if (menuWeaponPrefab != null)
            {
                _menuPawnWeapon = menuWeaponPrefab.GetComponent<MenuAvatarWeapon>();
                
                // Add IK for weapons without a one handed stance
                if (_menuPawnWeapon.OneHandedWeaponStance == false)
                {
                    _menuIK.EndEffector = _menuPawnWeapon.EndEffector;
                }

                _menuPawnWeapon.SetMaterial(_weaponMaterial);
                _menuPawnWeapon.ShowInPlace();
                _geoLoaded = true;

                // Plays only if Land or WarpIn has already set _readyToAnimate; otherwise the
                // later Land call plays it.
                ShowLandAnimation();
            }
        }

        private void ShowWarpInAnimation()
        {
            // The effect animator's loading flag is cleared only when the weapon has loaded and
            // the avatar is ready to animate.
            if (_geoLoaded && _readyToAnimate)
            {
                if (_effectAnimator != null)
                {
                    _effectAnimator.SetBool(LoadingAvatarHash, false);
                }

                if (_menuPawnWeapon != null)
                {
                    _menuPawnWeapon.WarpIn();
                }
            }
        }

        private void ShowLandAnimation()
        {
            if (_geoLoaded && _readyToAnimate && _animator != null)
            {
                _animator.SetTrigger(HomeLandingHash);
            }
        }

        private void ShowTakeoffAnimation()
        {
            if (_geoLoaded && _readyToAnimate && _animator != null)
            {
                _animator.SetTrigger(HomeTakeoffHash);
            }
        }

        internal void WarpIn()
        {
            _readyToAnimate = true;
            ShowWarpInAnimation();
        }

        internal void Land()
        {
            _readyToAnimate = true;
            // Restores unit scale, which may replace a placement scale set by ShowInLobby or
            // DisplayInAmory.
            _transform.localScale = Vector3.one;
            ShowLandAnimation();
        }

        internal void Takeoff()
        {
            ShowTakeoffAnimation();
        }

        public void DisplayInAmory()
        {
            _transform.localPosition = _avatarPlacement.Position;
            _transform.localScale = _avatarPlacement.Scale;
            _transform.localRotation = _avatarPlacement.Rotation;
            // Also stored as the inherited origin rotation, so that field matches the armory pose.
            _originRotation = _avatarPlacement.Rotation;

            _animator.SetTrigger(ArmoryIdleHash);
        }

        public void ShowInLobby(Transform parent, HRListPlacement placement)
        {
            // With worldPositionStays false, the placement values below are taken relative to the
            // new parent.
            _transform.SetParent(parent, false);
            _transform.localPosition = placement.Position;
            _transform.localScale = placement.Scale;
            _transform.localRotation = placement.Rotation;

            // Unlike ShowAsLoading, this has no null check on the effect animator.
            _effectAnimator.SetBool(LoadingAvatarHash, true);
        }

        public void ShowAsLoading()
        {
            if (_effectAnimator != null)
            {
                _effectAnimator.SetBool(LoadingAvatarHash, true);
            }
        }
    }
}
