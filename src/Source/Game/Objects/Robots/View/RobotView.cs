/*
 * Visual behaviour of a robot model: weapon effects, spawn and despawn audio, animator triggers,
 * the owner's name tag, team colours and the projectile trail. The facade calls Configure,
 * CreateWeapon, PlaySpawnSound and SetTeamColor in that order on spawn, and PlayDespawnSound and
 * Explode on destruction. Tick keeps the trail on while a burst timer, set by FireWeapon, is above
 * zero. The name tag is visible only when the robot is visible and the user's PlayerNames setting
 * is on. The player-damaged signal triggers hit animations when this robot's spawn ID was hit.
 */
using Neon.Core.GameEngine;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.ZalbenexClientService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Menus.Settings;
using Source.Game.VisualEffects;
using Source.Game.Weapons.Trails;
using System;
using TMPro;
using UnityEngine;
using NorviRio.Core;

using Object = UnityEngine.Object;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// View for our Robot.
    /// </summary>
    public class RobotView : VisualAsset, IInitialize, ITickable
    {
        /// <summary>
        /// FireWeapon sets the burst timer to this value. At 60 ticks per second (a step of about
        /// 0.0167), Tick sees a positive value for 10 ticks, then turns the trail off on the 11th.
        /// </summary>
        private const float MinimumTrailEffectDuration = 0.16f;

        /// <summary>
        /// Animator parameter names are hashed once so that SetTrigger and SetBool avoid string
        /// lookups.
        /// </summary>
        private static readonly int ResetParam = Animator.StringToHash("reset");
        private static readonly int SpawnParam = Animator.StringToHash("Spawn");
        private static readonly int ExplodeParam = Animator.StringToHash("Explode");
        private static readonly int EnemyParam = Animator.StringToHash("Enemy");
        private static readonly int HitParam = Animator.StringToHash("Hit");
        private static readonly int HitOtherParam = Animator.StringToHash("HitOther");

        [SerializeField]
        private BaseProjectileTrail _projectileTrail;

        #region Injected

        private IPawnWeapon _weapon;
        private RobotVisualData _visuals;
        private WeaponVisualData _weaponVisuals;
        private uint _spawnID;
        private IVisualEffectService _visualEffectService;
        private IAudioService _audioService;
        private int _createSoundID;
        private Animator _animator;
        private float _trailBurstTimer;
        private IVisualDataService _visualDataService;
        private TextMeshPro _aliasTextInstance;
        private bool _isFriendlyToLocalPlayer;
        private CustomColors _customColours;
        private Color _teamOneColor;
        private Color _teamTwoColor;
        private bool _visible;
        private PlayerDamagedSignal _playerDamagedSignal;
        private UserSettingsData _userSettingsData;

        [Inject]
        public IPawnWeapon Weapon
        {
            get => _weapon;
            set => _weapon = value;
        }

        [Inject]
        public IVisualEffectService VisualEffectService
        {
            get => _visualEffectService;
            set => _visualEffectService = value;
        }

        [Inject]
        public IAudioService AudioService
        {
            get => _audioService;
            set => _audioService = value;
        }

        [Inject]
        public Animator Animator
        {
            get => _animator;
            set => _animator = value;
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            get => _visualDataService;
            set => _visualDataService = value;
        }

        [Inject]
        public CustomColors CustomColors
        {
            get => _customColours;
            set => _customColours = value;
        }

        [Inject]
        public PlayerDamagedSignal PlayerDamagedSignal
        {
            private get => _playerDamagedSignal;
            set => _playerDamagedSignal = value;
        }

        [Inject]
        private UserSettingsData UserSettingsData
        {
            set => _userSettingsData = value;
        }

        [Inject]
        private ShowAliasSignal ShowAliasSignal { get; set; }
        #endregion // Injected

        public void Initialize()
        {
            // -1 means no spawn sound is playing, and StopSpawnSound checks for it before calling
            // the audio service.
            _createSoundID = -1;

            if (_animator == null)
            {
                _logger.LogError("_animator not injected!");
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.Register(OnPlayerDamaged);
            }
            else
            {
                LogError("_playerDamagedSignal not injected!");
            }

            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event += OnShowAliasNames;
            }

            // The name colours are read once here; SetTeamColor uses them for friendly and enemy
            // names.
            _teamOneColor = _customColours.BlueNames;
            _teamTwoColor = _customColours.RedNames;

            // The name tag may not exist yet; Configure and SetTeamColor refresh its visibility
            // again.
            RefreshAliasVisibility();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _weapon = null;
            _visualEffectService = null;
            _audioService = null;
            _animator = null;

            if (_aliasTextInstance != null)
            {
                Destroy(_aliasTextInstance.gameObject);
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.Event -= OnPlayerDamaged;
            }

            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event -= OnShowAliasNames;
            }

            _aliasTextInstance = null;
            _userSettingsData = null;
            ShowAliasSignal = null;
        }

        public void Configure(RobotVisualData visualData, uint spawnID, string ownerName)
        {
            _visuals = visualData;
            _spawnID = spawnID;

            if (_visuals.PlayerAliasPrefab != null)
            {
                // Created without a parent and then parented to the view. SetParent keeps the
                // tag's world position.
                _aliasTextInstance = Instantiate(_visuals.PlayerAliasPrefab);
                var aliasTransform = _aliasTextInstance.transform;
                aliasTransform.SetParent(_transform);
                _aliasTextInstance.text = ownerName;
                RefreshAliasVisibility();
            }
        }

        public void CreateWeapon(Weapon weapon, WeaponVisualData visualData)
        {
            _weaponVisuals = visualData;
            // The weapon is loaded only when configuration succeeds, but the visuals are stored
            // anyway for SetWeaponColor.
            if (Weapon != null &&
                Weapon.ConfigureWeapon(weapon, visualData))
            {
                Weapon.LoadWeapon();
            }
        }

        public void FireWeapon(float angle)
        {
            Weapon.PlayFireSoundEffect(false);
            Weapon.DisplayMuzzleEffect(angle, false);
            Weapon.DisplayLightningEffect(angle);

            // Each shot restarts the burst at its full length instead of adding to the remaining
            // time.
            _trailBurstTimer = MinimumTrailEffectDuration;
        }

        public void PlaySpawnSound(bool isEnemy)
        {
            if (_visuals.CreateAudioEvent != null)
            {
                // The returned ID is kept so StopSpawnSound can cut this sound off. The sound
                // plays attached to the transform, so it follows the robot.
                _createSoundID = _audioService.Play(_visuals.CreateAudioEvent, _transform);
            }

            if (_animator != null)
            {
                // Reset comes first, then Enemy is set before the Spawn trigger, so the spawn
                // animation can read the team state.
                _animator.SetTrigger(ResetParam);
                _animator.SetBool(EnemyParam, isEnemy);
                _animator.SetTrigger(SpawnParam);
            }

            // Allows Tick to enable the trail and lets the next refresh show the name tag.
            _visible = true;
        }

        public void StopSpawnSound()
        {
            if (_createSoundID != -1)
            {
                _audioService.Stop(_createSoundID);
            }
        }

        public void PlayDespawnSound()
        {
            StopSpawnSound();

            if (_visuals.DespawnAudioEvent != null)
            {
                // Played at a fixed world position, because the facade destroys this object right
                // after despawning it.
                _audioService.Play(_visuals.DespawnAudioEvent, _transform.position);
            }
        }

        public void Explode()
        {
            _visible = false;
            if (_animator != null)
            {
                _animator.SetTrigger(ExplodeParam);
                // The animator's object is detached and destroyed after 4 seconds, so the
                // explosion animation can finish after the facade destroys the view.
                _animator.transform.SetParent(null);
                Destroy(_animator.gameObject, 4f);

                if (_projectileTrail != null)
                {
                    _projectileTrail.SetTrailState(false);
                }

                // Clears any pending burst so that Tick does not turn the trail back on.
                _trailBurstTimer = 0;
            }
        }

        public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam, bool ownedByLocalPlayer)
        {
            // Friendly when the two team values share any bit.
            _isFriendlyToLocalPlayer = !((team & localPlayerTeam) == 0);
            if (_aliasTextInstance != null)
            {
                // The owner's own robot is yellow, other friendly robots use the team-one colour,
                // and all others use the team-two colour.
                _aliasTextInstance.color = _isFriendlyToLocalPlayer ?
                        (ownedByLocalPlayer ? Color.yellow : _teamOneColor) : _teamTwoColor;
            }
            else
            {
                _logger.Log("Failed to set Robot View Alias Text Color because reference was null.");
            }

            SetWeaponColor(_weaponVisuals, _isFriendlyToLocalPlayer);
            RefreshAliasVisibility();
        }

        private void SetWeaponColor(WeaponVisualData visualData, bool friendlyToLocalPlayer)
        {
            if (visualData != null)
            {
                // Picks the team-one or team-two material from whether the robot is friendly to
                // the local player.
                AssetType assetType = (AssetType)(friendlyToLocalPlayer ? AssetType.MaterialTeamOne : AssetType.MaterialTeamTwo);
                if (visualData.PerkVisualData != null)
                {
                    // The material comes through a callback, which changes the renderer only when
                    // the lookup returns a material.
                    _visualDataService.GetAsset<Material>(visualData.PerkVisualData, assetType, material =>
                    {
                        if (material != null)
                        {
                            this._renderer.material = material;
                        }
                    });
                }
            }
            else
            {
                _logger.LogError("Cannot change the weapon color without setting a weapon first.");
            }
        }

        private void RefreshAliasVisibility()
        {
            // Set to visible (with respect to player settings)
            if (_aliasTextInstance != null && _userSettingsData != null)
            {
                // Visibility changes only when this runs. Because the facade calls SetTeamColor
                // after PlaySpawnSound, the tag appears at spawn.
                _aliasTextInstance.enabled = _visible && _userSettingsData.GameplaySettingsData.PlayerNames;
            }
        }

        public void Tick()
        {
            // The trail state is read before the timer is reduced, so a burst lasts at least one
            // tick.
            var enableTrail = _trailBurstTimer > 0;
            // While not visible the trail is left alone; Explode turns it off directly.
            if (_projectileTrail != null && _visible)
            {
                _projectileTrail.SetTrailState(enableTrail);
            }

            if (_trailBurstTimer > 0)
            {
                _trailBurstTimer -= Time.deltaTime;
            }
        }

        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, GameEntity hitEntity,
            int damage)
        {
            // Only positive damage between two different players, applied to the entity with this
            // robot's spawn ID, triggers an animation.
            if(victim != null && instigator != null && victim != instigator && hitEntity != null && hitEntity.SpawnID == _spawnID && damage > 0)
            {
                // Hit plays when a player owned by this client damaged a player not owned by it;
                // every other qualifying hit plays HitOther.
                if (!victim.IsOwner && instigator.IsOwner)
                {
                    _animator.SetTrigger(HitParam);
                }
                else
                {
                    _animator.SetTrigger(HitOtherParam);
                }
            }
        }

        private void OnShowAliasNames(bool showAliasName)
        {
            // The flag is ignored; visibility is read again from the user settings.
            RefreshAliasVisibility();
        }
    }
}
