/*
 * Drives the visible weapon a pawn holds. ConfigureWeapon stores the weapon and its visual data,
 * and LoadWeapon requests the prefab asynchronously. OnPrefabLoad then instantiates it, parents it
 * to a hand bone, preloads its effects, requests its material and raises WeaponLoaded. Until that
 * load completes, most display and sound methods do nothing because they need the VisualWeapon.
 * Looping fire and charge sounds are tracked by the ids the audio service returns, with -1 meaning
 * none. Tick stops the loop once fire calls stop refreshing it, and Dispose stops both sounds and
 * releases the prefab and material.
 */
using System;
using JetBrains.Annotations;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Weapons;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnWeapon : IPawnWeapon, IDisposable, ITickable
    {
        /// <summary>
        /// Milliseconds per second. ShootInterval is divided by this to get seconds, and compared
        /// against it to mark one-shot weapons.
        /// </summary>
        private const float Millisecond = 1000;

        #region Variables

        [CanBeNull] private Weapon _weapon;
        private WeaponAttribute _weaponAttributes;
        /// <summary>
        /// Weapon id used in log messages and in the material request. It holds int.MinValue until
        /// a non-null weapon is configured.
        /// </summary>
        private int _id;
        private IPawnBones _playerBones;
        private ISBMLog _logger;
        [CanBeNull] private VisualWeapon _visualWeapon;
        [CanBeNull] private IAudioService _audioService;
        /// <summary>
        /// Audio id of the looping fire sound, or -1 when none is playing. PlayFireSoundEffect will
        /// not restart the fire sounds while this is set.
        /// </summary>
        private int _loopingEffectId = -1;
        /// <summary>
        /// Audio id of the charge sound, or -1 when none is playing. This keeps
        /// PlayChargeSoundEffect from stacking a second charge sound.
        /// </summary>
        private int _chargeId = -1;
        /// <summary>
        /// Seconds since the last PlayFireSoundEffect call. That call resets it to zero, and Tick
        /// advances it while the loop plays.
        /// </summary>
        private float _audioTime;
        private WeaponVisualData _visualData;
        private IVisualEffectService _visualEffectService;
        private IDataService _dataService;
        private IVisualDataService _visualDataService;
        private ClientPhysics _physics;
        private IResourceService _resourceService;
        /// <summary>
        /// Material delivered by OnMaterialLoad. It is released with the prefab under the visual
        /// data's MaterialLowRes key.
        /// </summary>
        private Material _weaponMaterial;
        /// <summary>
        /// Read when the material arrives, because SetMaterial resets the look and the invisibility
        /// tint must be applied again afterwards.
        /// </summary>
        private bool _isInvisible;
        private CustomColors _customColors;
        #endregion Variables

        #region Constructors

        public PawnWeapon(
            ISBMLog logger,
            IPawnBones actorBones,
            IAudioService audioService,
            IVisualEffectService visualEffectService,
            IDataService dataService,
            IVisualDataService visualDataService,
            ClientPhysics physics,
            IResourceService resourceService,
            CustomColors customColors)
        {
            _logger = logger;
            _playerBones = actorBones;
            _id = int.MinValue;
            _audioService = audioService;
            _visualEffectService = visualEffectService;
            _dataService = dataService;
            _visualDataService = visualDataService;
            _physics = physics;
            _resourceService = resourceService;
            _customColors = customColors;

            // Missing dependencies are only logged here, so construction still completes with null
            // services.
            if (_audioService == null)
            {
                _logger.LogError("Audio service is not valid!");
            }

            if (_playerBones == null)
            {
                _logger.LogError("Actor bones is not valid!");
            }

            if (_visualEffectService == null)
            {
                _logger.LogError("Visual effect service is not valid!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service is not valid!");
            }

            if (_visualDataService == null)
            {
                _logger.LogError("Visual Data service is not valid!");
            }
        }

        #endregion Constructors

        #region Events

        /// <inheritdoc />
        public event ActorWeaponLoadedHandler WeaponLoaded;

        #endregion Events

        #region Properties

        public bool IsInvisible
        {
            get => _isInvisible;
            set => _isInvisible = value;
        }

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public void Tick()
        {
            if (_loopingEffectId != -1 && _weapon != null)
            {
                _audioTime += Time.deltaTime;
                // The loop is allowed two shoot intervals without a new shot. For example, a
                // ShootInterval of 150 ms gives 150 * 2 / 1000 = 0.3 s, so the loop stops 0.3 s
                // after the last fire call.
                float fireTimeSec = _weapon.ShootInterval * 2 / Millisecond;

                // Give some time buffer before stopping due to the animation and timer being slightly off
                if (_audioTime >= fireTimeSec && _audioService != null && _loopingEffectId != -1)
                {
                    _audioService.Stop(_loopingEffectId);
                    // Clearing the id lets the next PlayFireSoundEffect start the start and loop
                    // sounds again.
                    _loopingEffectId = -1;
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The sounds are stopped while the audio service reference is still held, because it
            // is cleared below.
            if (_loopingEffectId != -1)
            {
                _audioService.Stop(_loopingEffectId);
            }

            if (_chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }

            // The assets are released under the same visual data keys they were loaded with, so
            // this check needs _visualData to still be set.
            if (_visualData != null)
            {
                _resourceService.ReleaseAsset(_visualData.InGamePrefab, _visualWeapon);
                _resourceService.ReleaseAsset(_visualData.MaterialLowRes, _weaponMaterial);
            }

            _loopingEffectId = -1;
            _chargeId = -1;
            _weapon = null;
            _visualEffectService = null;
            _audioService = null;
            _dataService = null;
            _resourceService = null;
            _weaponMaterial = null;
            _visualData = null;
        }

        /// <inheritdoc />
        public bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData)
        {
            bool success = false;

            // Configuring the same weapon and visual data again returns false and keeps the loaded
            // prefab. Any change releases the old instance first, using the old _visualData keys,
            // which is why the release runs before _visualData is overwritten.
            if (_weapon != weapon || _visualData != visualData)
            {
                if (_visualWeapon != null)
                {
                    _resourceService.ReleaseAsset(_visualData.InGamePrefab, _visualWeapon);
                    _resourceService.ReleaseAsset(_visualData.MaterialLowRes, _weaponMaterial);
                    _visualWeapon = null;
                    _weaponMaterial = null;
                }

                _visualData = visualData;
                _weapon = weapon;
                success = true;

                // A null weapon is accepted and still returns true, but it leaves _id and the
                // attributes as they were.
                if (_weapon != null)
                {
                    _id = _weapon.ID;

                    // For example, a 1200 ms interval sets OneShot, while a 150 ms interval resets
                    // the attributes to None.
                    if (_weapon.ShootInterval > Millisecond)
                    {
                        _weaponAttributes |= WeaponAttribute.OneShot;
                    }
                    else
                    {
                        _weaponAttributes = WeaponAttribute.None;
                    }
                }
            }

            return success;
        }

        /// <inheritdoc />
        public void LoadWeapon()
        {
            if (_visualData != null && _visualData.InGamePrefab != null)
            {
                // The prefab arrives later through OnPrefabLoad, so the VisualWeapon does not
                // exist when this method returns.
                _resourceService.GetAsset<GameObject>(_visualData.AssetBundleName, _visualData.InGamePrefab, OnPrefabLoad);
            }
            else
            {
                _logger.LogError("Unable to find in game asset! ID: {0}", _id);
            }
        }

        /// <inheritdoc />
        public void ShowWeapon(bool show = true)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.Show(show);
            }
        }

        /// <inheritdoc />
        public void DisplayMuzzleEffect(float angle, bool localPlayer)
        {
            if (_visualData != null && _visualWeapon != null)
            {
                if (_visualData.MuzzleFlash != null && _visualWeapon.BarrelTip != null)
                {
                    _visualWeapon.DisplayMuzzleFlash();
                    // The flash is rotated about the z axis by the negated angle so it points
                    // along the barrel.
                    _visualEffectService.Play(_visualData.MuzzleFlash, _visualWeapon.BarrelTip.position, Quaternion.Euler(0, 0, -angle), localPlayer);
                }

                if (_visualData.ShellCasings != null && _visualWeapon.Breach != null)
                {
                    // Shell casings use a fixed rotation that does not depend on the aim angle.
                    _visualEffectService.Play(_visualData.ShellCasings, _visualWeapon.Breach.position, Quaternion.Euler(-90f, 180f, 0f), localPlayer);
                }
            }
        }

        /// <inheritdoc />
        public void DisplayLightningEffect(float angle)
        {
            if (_visualData != null && _visualData.MuzzleLightning != null && _visualWeapon != null && _physics != null && _weapon != null)
            {
                Vector2 start = _visualWeapon.BarrelTip.position;
                Vector2 hitEnd; // If no intersection found, get max distance possible

                const float unitsPerPixel = 1f / 64;
                // The length comes from travel time multiplied by speed, converted to world units.
                // For example, ExplodeTime 500 and Force 640 give 500 * 0.001 * 640 / 64 = 5
                // units.
                float safeLightningDistance = _weapon.ExplodeTime * 0.001f * _weapon.Force * unitsPerPixel;
                _physics.Raycast(start, angle.ConvertNeonToYUpAngle(), out hitEnd, safeLightningDistance);

                // Each call creates a new LightningBolt instance that runs from the barrel tip to
                // the raycast end point.
                LightningBolt newLightningEffect = UnityEngine.Object.Instantiate(_visualData.MuzzleLightning);
                newLightningEffect.Init(start, hitEnd);
            }
        }

        /// <inheritdoc />
        public void UpdateTrailEffect(bool isFiring)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.UpdateTrailEffect(isFiring);
            }
        }

        public void PlayDecaySoundEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                // The sound is attached to the weapon transform, so it follows the weapon as it
                // moves.
                _audioService.Play(_visualData.AudioEnd, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        public void PlayCooldownEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _audioService != null)
            {
                _audioService.Play(_visualData.AudioCooldown, _visualWeapon.Transform, isLocalPlayer);
            }
        }

        /// <inheritdoc />
        public void PlayFireSoundEffect(bool isLocalPlayer)
        {
            // While the loop is playing, repeated shots skip the start sounds but still reset
            // _audioTime below, which keeps Tick from stopping the loop.
            bool isAudioLooping = _loopingEffectId != -1;

            if (_audioService != null && _visualWeapon != null && !isAudioLooping)
            {
                bool oneShot = (_weaponAttributes & WeaponAttribute.OneShot) != 0;

                if (oneShot)
                {
                    // One-shot weapons play the cooldown sound together with the start sound on
                    // every shot.
                    _audioService.Play(_visualData.AudioCooldown, _visualWeapon.Transform, isLocalPlayer);
                }

                _audioService.Play(_visualData.AudioStart, _visualWeapon.Transform, isLocalPlayer);

                if (_visualData.AudioLoop != null)
                {
                    // Only the loop's id is kept. The start and cooldown sounds play out on their
                    // own and cannot be stopped here.
                    _loopingEffectId = _audioService.Play(_visualData.AudioLoop, _visualWeapon.Transform, isLocalPlayer);
                }
            }

            _audioTime = 0;
        }

        /// <inheritdoc />
        public void PlayChargeSoundEffect(bool isLocalPlayer)
        {
            if (_visualWeapon != null && _visualData != null)
            {
                // The charge sound starts only once per charge, but the visual charge effect
                // replays on every call.
                if (_audioService != null && _chargeId == -1)
                {
                    _chargeId = _audioService.Play(_visualData.AudioCharge, _visualWeapon.Transform, isLocalPlayer);
                }

                _visualWeapon.PlayChargeEffect();
            }
        }

        /// <inheritdoc />
        public void CancelChargeSoundEffect()
        {
            if (_visualWeapon != null && _audioService != null && _chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }

            // The id is cleared even when nothing was stopped, so a later charge can start a fresh
            // sound.
            _chargeId = -1;
        }

        /// <inheritdoc />
        public void SetTint(Color color)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetTint(color);
            }
        }

        /// <inheritdoc />
        public void SetDoubleDamageEffect(bool enabled)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetPowerUpEffect(enabled);
            }
        }

        /// <inheritdoc />
        public void SetTriggerHappyEffect(bool enabled)
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.SetRapidFireEffect(enabled);
            }
        }

        /// <inheritdoc />
        public void PlayXPEffect()
        {
            if (_visualWeapon != null)
            {
                _visualWeapon.PlayXPEffect();
            }
        }

        /// <summary>
        /// Runs when the prefab load completes. WeaponLoaded is raised only if the instance has a
        /// VisualWeapon and both prop bones exist. On the other paths only an error is logged,
        /// although _visualWeapon may remain set but unparented.
        /// </summary>
        private void OnPrefabLoad(GameObject asset)
        {
            if (asset != null)
            {
                GameObject weaponObject = UnityEngine.Object.Instantiate(asset);
                _visualWeapon = weaponObject.GetComponent<VisualWeapon>();

                if (_visualWeapon != null)
                {
                    if (_playerBones != null && _playerBones.Prop1 != null && _playerBones.Prop2 != null)
                    {
                        Transform weaponTransform = _visualWeapon.Transform;
                        // Primary weapons and weapons with stance ID 2 attach to Prop1, and all
                        // others attach to Prop2.
                        Transform parentTransform = (_weapon.WeaponType.IsPrimary || _weapon.WeaponType.StanceID == 2) ? _playerBones.Prop1 : _playerBones.Prop2;
                        if (weaponTransform != null && parentTransform != null)
                        {
                            weaponTransform.Parent(parentTransform);
                        }

                        if (_visualData.MuzzleFlash != null)
                        {
                            _visualEffectService.Load(_visualData.MuzzleFlash);
                        }

                        if (_visualData.ShellCasings != null)
                        {
                            _visualEffectService.Load(_visualData.ShellCasings);
                        }

                        // The trail starts switched off until UpdateTrailEffect reports firing.
                        _visualWeapon.UpdateTrailEffect(false);

                        if (!string.IsNullOrEmpty(_visualData.MaterialLowRes))
                        {
                            // The material is requested by weapon id only after the prefab exists,
                            // so OnMaterialLoad can normally apply it straight away.
                            _visualDataService.GetWeaponAsset<Material>(_id, AssetType.MaterialLowRes, OnMaterialLoad);
                        }

                        WeaponLoaded?.Invoke(this);
                    }
                    else
                    {
                        _logger.LogError("Unable to attach weapon to player bones! WeaponID: {0} Prop1 null: {1} Prop2 null: {2}", _id, _playerBones.Prop1 == null, _playerBones.Prop2 == null);
                    }
                }
                else
                {
                    _logger.LogError("Creating an invalid weapon! ID: {0}", _id);
                }
            }
            else
            {
                _logger.LogError("Null asset retrieved for weapon ID: {0}", _id);
            }
        }

        /// <summary>
        /// Stores the material even when no VisualWeapon exists, so Dispose can still release it.
        /// </summary>
        private void OnMaterialLoad(Material asset)
        {
            _weaponMaterial = asset;

            if (_visualWeapon != null)
            {
                _visualWeapon.SetMaterial(_weaponMaterial);

                if (_isInvisible)
                {
                    SetTint(_customColors.InvisibilityTint);
                }
            }
        }

        #endregion Methods
    }
}
