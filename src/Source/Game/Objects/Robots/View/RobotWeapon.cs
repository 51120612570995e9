/*
 * Plays a pawn weapon's sounds and visual effects from its weapon data and visual data, placing
 * them at the pawn's Prop1 bone. ConfigureWeapon must run first to store the weapon and visual
 * data. LoadWeapon then loads the muzzle flash through the visual effect service and raises
 * WeaponLoaded, and the Play and Display methods read the stored data afterwards. A fire call may
 * start a looping sound and resets a timer that Tick advances each frame, stopping the loop once
 * firing pauses. Sound handles of -1 mean nothing is playing, and Dispose stops any live sounds
 * and drops the services.
 */
using System;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.View;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    public sealed class RobotWeapon : IPawnWeapon, ITickable, IDisposable
    {
        public bool IsInvisible { get; set; }
        /// <summary>
        /// Milliseconds per second: it converts ShootInterval from milliseconds to seconds in Tick,
        /// and any interval above it makes ConfigureWeapon mark the weapon as one-shot.
        /// </summary>
        private const float Millisecond = 1000.0f;

        public event ActorWeaponLoadedHandler WeaponLoaded;

        private Weapon _weapon;
        private WeaponAttribute _weaponAttributes;
        /// <summary>
        /// Handle of the looping fire sound returned by the audio service, or -1 when no loop is
        /// playing; Tick and Dispose stop it through this handle.
        /// </summary>
        private int _loopingEffectId = -1;
        /// <summary>
        /// Handle of the charge sound, or -1 when none is playing; it keeps PlayChargeSoundEffect
        /// from starting a second copy.
        /// </summary>
        private int _chargeId = -1;
        /// <summary>
        /// Set to int.MinValue in the constructor and only read by LoadWeapon's error message.
        /// </summary>
        private int _id;
        private IPawnBones _playerBones;
        private SBM.Logging.ISBMLog _logger;
        private IAudioService _audioService;
        /// <summary>
        /// Seconds since the last PlayFireSoundEffect call, advanced by Tick only while a loop is
        /// playing.
        /// </summary>
        private float _audioTime;
        private WeaponVisualData _visualData;
        private IVisualEffectService _visualEffectService;
        private IDataService _dataService;
        private ClientPhysics _physics;

        public RobotWeapon(
            SBM.Logging.ISBMLog logger,
            IPawnBones actorBones,
            IAudioService audioService,
            IVisualEffectService visualEffectService,
            IDataService dataService,
            ClientPhysics physics)
        {
            // Missing dependencies are logged as errors but not rejected, so construction carries
            // on and later calls rely on their own null checks.
            _logger = logger;
            _playerBones = actorBones;
            _id = int.MinValue;
            _audioService = audioService;
            _visualEffectService = visualEffectService;
            _dataService = dataService;
            _physics = physics;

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
        }

        /// <summary>
        /// Stops the looping fire sound once firing has paused. Example: a ShootInterval of 150
        /// gives a timer of 150 * 2 / 1000 = 0.3 s, so the loop stops 0.3 s after the last fire
        /// call, because each fire call resets _audioTime to zero.
        /// </summary>
        public void Tick()
        {
            if (_loopingEffectId != -1 && _weapon != null)
            {
                _audioTime += Time.deltaTime;
                float timer = _weapon.ShootInterval * 2.0f / Millisecond;

                if (_audioTime >= timer && _audioService != null && _loopingEffectId != -1)
                {
                    _audioService.Stop(_loopingEffectId);
                    _loopingEffectId = -1;
                }
            }
        }

        /// <summary>
        /// Live sounds are stopped before the audio service is nulled, since their handles cannot
        /// be stopped afterwards; once it is null, the sound methods skip their work through their
        /// audio service checks.
        /// </summary>
        public void Dispose()
        {
            if (_loopingEffectId != -1)
            {
                _audioService.Stop(_loopingEffectId);
            }

            if (_chargeId != -1)
            {
                _audioService.Stop(_chargeId);
            }

            _loopingEffectId = -1;
            _chargeId = -1;
            _weapon = null;
            _visualEffectService = null;
            _audioService = null;
            _dataService = null;
        }

        /// <summary>
        /// Returns true only when the weapon or visual data reference differs from the stored one,
        /// so callers can tell whether anything changed. Example: a ShootInterval of 1500 exceeds
        /// 1000 and adds the OneShot flag, while 800 resets the flags to None. A null weapon is
        /// stored but leaves the flags as they were.
        /// </summary>
        public bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData)
        {
            bool ret = false;
            if (_weapon != weapon || _visualData != visualData)
            {
                _visualData = visualData;
                _weapon = weapon;
                ret = true;

                if (_weapon != null)
                {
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

            return ret;
        }

        /// <summary>
        /// Needs ConfigureWeapon to have stored non-null weapon and visual data; otherwise it only
        /// logs an error and WeaponLoaded is not raised.
        /// </summary>
        public void LoadWeapon()
        {
            if (_weapon != null && _playerBones != null && _visualData != null)
            {
                if (_visualData.MuzzleFlash != null)
                    _visualEffectService.Load(_visualData.MuzzleFlash);

                // The handler is copied to a local before the null check, so a subscriber removed
                // between the check and the call cannot cause a null invocation.
                ActorWeaponLoadedHandler handler = WeaponLoaded;
                if (handler != null)
                {
                    handler(this);
                }
            }
            else
            {
                _logger.LogError("Unable to find in game asset! ID: {0}", _id);
            }
        }

        public void ShowWeapon(bool show = true)
        {

        }

        /// <summary>
        /// The effect is placed at the Prop1 bone and rotated about the z axis by the negated
        /// angle.
        /// </summary>
        public void DisplayMuzzleEffect(float angle, bool localPlayer)
        {
            if (_visualData != null && _visualData.MuzzleFlash != null && _playerBones.Prop1 != null)
                _visualEffectService.Play(_visualData.MuzzleFlash, _playerBones.Prop1.position,
                    Quaternion.Euler(0f, 0f, -angle), localPlayer);
        }

        public void DisplayLightningEffect(float angle)
        {
            if (_visualData != null && _visualData.MuzzleLightning != null && _playerBones.Prop1 != null && _physics != null && _weapon != null)
            {
                Vector2 startPoint = (Vector2) _playerBones.Prop1.position;
                Vector2 endPoint;
                
                // Raycast length factor taken from the weapon stats. Example: ExplodeTime 500 and
                // Force 128 give 500 * 0.001 * 128 / 64 = 1.
                float strengthModifier = _weapon.ExplodeTime * 0.001f * _weapon.Force / 64f;
                
                // The angle is converted before the raycast, and the point where the bolt ends
                // comes back through endPoint.
                _physics.Raycast(startPoint, MathUtility.ConvertNeonToYUpAngle(angle), out endPoint, strengthModifier);

                // Each call instantiates a new copy of the lightning prefab, and this class keeps
                // no reference to it.
                var lightningBolt = UnityEngine.Object.Instantiate(_visualData.MuzzleLightning);
                lightningBolt.Init(startPoint, endPoint);
            }
        }
        
        public void UpdateTrailEffect(bool isFiring)
        {
            
        }
        
        public void PlayDecaySoundEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
                _audioService.Play(_visualData.AudioEnd, _playerBones.Prop1, isLocalPlayer);
        }

        public void PlayCooldownEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
                _audioService.Play(_visualData.AudioCooldown, _playerBones.Prop1, isLocalPlayer);
        }

        /// <summary>
        /// While the loop is still playing, repeat calls only reset the timer, so continuous fire
        /// keeps one loop alive instead of replaying the start clip. One-shot weapons also play the
        /// cooldown clip together with the start clip.
        /// </summary>
        public void PlayFireSoundEffect(bool isLocalPlayer)
        {
            bool isLoopingPlaying = _loopingEffectId != -1;
            if (_audioService != null && _playerBones.Prop1 != null && !isLoopingPlaying)
            {
                bool isOneShot = (_weaponAttributes & WeaponAttribute.OneShot) != 0;
                if (isOneShot)
                {
                    _audioService.Play(_visualData.AudioCooldown, _playerBones.Prop1, isLocalPlayer);
                }
                _audioService.Play(_visualData.AudioStart, _playerBones.Prop1, isLocalPlayer);

                if (_visualData.AudioLoop != null)
                {
                    // The handle is kept so Tick can stop the loop after a pause, and so later
                    // calls can tell that the loop is running.
                    _loopingEffectId = _audioService.Play(_visualData.AudioLoop, _playerBones.Prop1, isLocalPlayer);
                }
            }

            // Reset even when no sound was started, which pushes back Tick's stop.
            _audioTime = 0f;
        }

        public void PlayChargeSoundEffect(bool isLocalPlayer)
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                // Starts the charge sound only when no charge handle is held, so repeated calls do
                // not stack sounds.
                if (_chargeId == -1)
                {
                    _chargeId = _audioService.Play(_visualData.AudioCharge, _playerBones.Prop1, isLocalPlayer);
                }
            }
        }

        public void CancelChargeSoundEffect()
        {
            if (_playerBones.Prop1 != null && _audioService != null)
            {
                if (_chargeId != -1)
                {
                    _audioService.Stop(_chargeId);
                }
            }
            // Cleared outside the checks, so the next charge call can start a new sound even when
            // the stop was skipped.
            _chargeId = -1;
        }

        public void SetTint(Color color)
        {

        }

        public void SetDoubleDamageEffect(bool enabled)
        {
            
        }

        public void SetTriggerHappyEffect(bool enabled)
        {
            
        }

        public void PlayXPEffect()
        {
            
        }
    }
}
