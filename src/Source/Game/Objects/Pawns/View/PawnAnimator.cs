/*
 * Drives a Unity Animator for one pawn from gameplay signals. The constructor stores its
 * dependencies and registers a callback on each signal it receives, logging an error for each
 * missing dependency instead of throwing. Callbacks mostly write animator parameters through
 * cached hashes, and only while the animator is active and enabled. Grounded state, angle,
 * incline, primary flag and stance are kept in fields so OnPawnAnimatorEnabled can push them back
 * when the animator is switched on again. Through IActorAnimator, other code can pause the
 * animator, enable or disable it, and fire the shoot trigger.
 */
using System;
using SBM.Logging;
using Source.Core.Audio;
using Source.Core.WebServices.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnAnimator : IActorAnimator, IDisposable
    {
        #region Static Fields
        
        /// <summary>
        /// Names are hashed once with Animator.StringToHash so each Set call skips string lookup.
        /// Each name must match a parameter in the animator controller exactly, including case.
        /// </summary>
        private static int DirectionParameter = Animator.StringToHash("Direction");
        private static int JumpParameter = Animator.StringToHash("Jump");
        private static int UpParameter = Animator.StringToHash("Up");
        private static int ShootParameter = Animator.StringToHash("Shoot");
        private static int PrimaryParameter = Animator.StringToHash("Primary");
        private static int OnFloorParameter = Animator.StringToHash("OnFloor");
        private static int AngleParameter = Animator.StringToHash("Angle");
        private static int SpawnParameter = Animator.StringToHash("Spawn");
        private static int FallHeightParameter = Animator.StringToHash("FallHeight");
        private static int TimeScaleParameter = Animator.StringToHash("TimeScale");
        private static int RateOfFireParameter = Animator.StringToHash("RateOfFire");
        private static int RecoilParameter = Animator.StringToHash("Recoil");
        private static int ChargeTimeParameter = Animator.StringToHash("ChargeTime");
        private static int ChargingParameter = Animator.StringToHash("Charge");
        private static int StanceParameter = Animator.StringToHash("Stance");
        private static int InclineParameter = Animator.StringToHash("Incline");
        private static int SpeedParameter = Animator.StringToHash("Speed");
        private static int ResetParamter = Animator.StringToHash("reset");
        
        #endregion

        #region Constant Fields

        /// <summary>
        /// Each Unit world is 64 pixels, this can be used to convert 
        /// Pixels to units.
        /// </summary>
        private const float PixelsPerUnit = 64;

        /// <summary>
        /// Values written to the Direction integer parameter.
        /// </summary>
        private const int LeftDirection = -1;
        private const int RightDirection = 1;
        private const int NoDirection = 0;

        #endregion
        
        #region Private Fields
        
        private PawnFlagChangedSignal _pawnFlagChangedSignal;
        private ActorAngleChangedSignal _actorAngleChangedSignal;
        private ActorInclineChangedSignal _actorInclineChangedSignal;
        private ISBMLog _logger;
        private Animator _animator;
        private GameSettings _gameSettings;
        private ActorSpawnedSignal _actorSpawnedSignal;
        private ActorCurrentVelocitySignal _actorCurrentVelocitySignal;
        /// <summary>
        /// Grounded is updated even while the animator is disabled. OnActorVelocityChange uses it
        /// to choose between the landing and horizontal speed parameters.
        /// </summary>
        private bool _grounded;
        private PawnWeaponChangedSignal _pawnWeaponChangedSignal;
        private bool _primary;
        /// <summary>
        /// Holds ShootRelease of the current weapon. At zero, the Charge bool can never become
        /// true.
        /// </summary>
        private int _currentWeaponChargeAmount;
        private int _stanceID;
        private PawnAnimatorEnabledSignal _pawnAnimatorEnabledSignal;
        private IAudioService _audioService;
        /// <summary>
        /// Last angle and incline received, kept for replay when the animator is re-enabled.
        /// </summary>
        private float _angle;
        private float _incline;

        #endregion
        
        #region Constructor

        public PawnAnimator(
            ISBMLog logger,
            Animator animator,
            GameSettings gameSettings,
            PawnFlagChangedSignal playerMovementChangedSignal,
            ActorAngleChangedSignal actorAngleChangedSignal,
            ActorInclineChangedSignal actorInclineChangedSignal,
            ActorSpawnedSignal actorSpawnedSignal,
            ActorCurrentVelocitySignal actorCurrentVelocitySignal,
            PawnWeaponChangedSignal pawnWeaponChangedSignal,
            PawnAnimatorEnabledSignal pawnAnimatorEnabledSignal,
            IAudioService audioService)
        {
            _logger = logger;
            _animator = animator;
            _gameSettings = gameSettings;
            _pawnFlagChangedSignal = playerMovementChangedSignal;
            _actorAngleChangedSignal = actorAngleChangedSignal;
            _actorInclineChangedSignal = actorInclineChangedSignal;
            _actorSpawnedSignal = actorSpawnedSignal;
            _actorCurrentVelocitySignal = actorCurrentVelocitySignal;
            _pawnWeaponChangedSignal = pawnWeaponChangedSignal;
            _pawnAnimatorEnabledSignal = pawnAnimatorEnabledSignal;
            _audioService = audioService;
            
            // Missing dependencies are only logged, so construction completes. Later callbacks use
            // _animator and _gameSettings without null checks.
            if (_animator == null)
            {
                _logger.LogError("Animator not assigned!");
            }
            
            if (_pawnFlagChangedSignal != null)
            {
                _pawnFlagChangedSignal.Register(OnPlayerMove);
            }
            else
            {
                _logger.LogError("Player move signal is invalid!");
            }

            if (_actorAngleChangedSignal != null)
            {
                _actorAngleChangedSignal.Register(OnPlayerAngleChanged);
            }
            else
            {
                _logger.LogError("Player angle changed signal is invalid!");
            }

            if (_actorInclineChangedSignal != null)
            {
                _actorInclineChangedSignal.Register(OnPlayerInclineChanged);
            }
            else
            {
                _logger.LogError("Player incline changed signal is invalid!");
            }

            if (_gameSettings == null || _gameSettings.AnimationSettings == null)
            {
                _logger.LogError("game settings not injected!");
            }

            if (_actorSpawnedSignal != null)
            {
                _actorSpawnedSignal.Register(OnActorSpawned);
            }
            else
            {
                _logger.LogError("On actor spawned signal not injected!");
            }

            if (_actorCurrentVelocitySignal != null)
            {
                _actorCurrentVelocitySignal.Register(OnActorVelocityChange);
            }
            else
            {
                _logger.LogError("On actor velocity change not injected!");
            }

            if (_pawnWeaponChangedSignal != null)
            {
                _pawnWeaponChangedSignal.Register(OnPawnWeaponChangedSignal);
            }
            else
            {
                _logger.LogError("Player weapon changed signal not injected!");
            }

            if (_pawnAnimatorEnabledSignal != null)
            {
                // This signal is subscribed through a C# event rather than Register, so Dispose
                // removes it with -=.
                _pawnAnimatorEnabledSignal.Event += OnPawnAnimatorEnabled;
            }
            else
            {
                _logger.LogError("Pawn animator enabled signal not injected");
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            if (_pawnFlagChangedSignal != null)
            {
                _pawnFlagChangedSignal.UnRegister(OnPlayerMove);
            }

            if(_actorAngleChangedSignal != null)
            {
                _actorAngleChangedSignal.UnRegister(OnPlayerAngleChanged);
            }
            
            if (_actorSpawnedSignal != null)
            {
                _actorSpawnedSignal.UnRegister(OnActorSpawned);
            }

            if (_actorCurrentVelocitySignal != null)
            {
                _actorCurrentVelocitySignal.UnRegister(OnActorVelocityChange);
            }
            
            if (_pawnWeaponChangedSignal != null)
            {
                _pawnWeaponChangedSignal.UnRegister(OnPawnWeaponChangedSignal);
            }
            
            if (_pawnAnimatorEnabledSignal != null)
            {
                _pawnAnimatorEnabledSignal.Event -= OnPawnAnimatorEnabled;
            }

            _pawnAnimatorEnabledSignal = null;
            _pawnFlagChangedSignal = null;
            _actorAngleChangedSignal = null;
            _actorSpawnedSignal = null;
            _pawnWeaponChangedSignal = null;
            _audioService = null;
        }

        #endregion
        
        #region Implementation of IActorAnimator
        
        public void PauseAnimation()
        {
            // ReferenceEquals skips Unity's overloaded null check, so a destroyed Animator whose
            // managed object still exists passes this guard. A speed of 0 freezes playback at the
            // current frame without disabling the component.
            if (!ReferenceEquals(_animator, null))
            {
                _animator.speed = 0f;
            }
        }

        public void ToggleAnimator(bool enabled)
        {
            if (!ReferenceEquals(_animator, null))
            {
                _animator.enabled = enabled;
            }
        }

        public void ShotFired()
        {
            // The trigger is set only while the component is enabled and its GameObject is active.
            if (_animator != null && _animator.isActiveAndEnabled)
            {
                _animator.SetTrigger(ShootParameter);
            }
        }

        #endregion

        #region Callbacks

        private void OnPawnAnimatorEnabled()
        {
            // Resets to the primary weapon and stance 0, and reapplies the cached grounded, angle
            // and incline values. It then clears charging and fires the reset trigger, so the
            // state machine restarts from a known state. This path does not check
            // isActiveAndEnabled.
            _primary = true;
            _stanceID = 0;

            _animator.SetBool(OnFloorParameter, _grounded);
            _animator.SetBool(PrimaryParameter, _primary);
            _animator.SetInteger(StanceParameter, _stanceID);
            _animator.SetFloat(AngleParameter, _angle);
            _animator.SetFloat(InclineParameter, _incline);
            _animator.SetInteger(ChargeTimeParameter, 0);
            _animator.SetBool(ChargingParameter, false);
            _animator.SetTrigger(ResetParamter);
        }

        private void OnPlayerMove(PawnFlag movement, bool value)
        {
            // Grounded is recorded before the enabled check so the field stays current while the
            // animator is off.
            if (movement == PawnFlag.Grounded)
            {
                _grounded = value;
            }

            if(_animator.isActiveAndEnabled)
            {
                // Direction changes only on a true value. A false MoveLeft or MoveRight keeps the
                // previous direction until None arrives with true.
                if (movement == PawnFlag.MoveLeft && value)
                {
                    _animator.SetInteger(DirectionParameter, LeftDirection);
                }
                else if (movement == PawnFlag.MoveRight && value)
                {
                    _animator.SetInteger(DirectionParameter, RightDirection);
                }
                else if (movement == PawnFlag.None && value)
                {
                    _animator.SetInteger(DirectionParameter, NoDirection);
                }

                // Jump fires its trigger whatever the value is.
                if (movement == PawnFlag.Jump)
                {
                    _animator.SetTrigger(JumpParameter);
                }

                if (movement == PawnFlag.Jetpacking)
                {
                    _animator.SetBool(UpParameter, value);
                }

                if (movement == PawnFlag.Grounded)
                {
                    _grounded = value;
                    _animator.SetBool(OnFloorParameter, value);
                }

                if (movement == PawnFlag.WeaponCharging)
                {
                    // Example: with ShootRelease 0, Charge stays false even while charging. With
                    // ShootRelease 3 and value true, Charge is true.
                    _animator.SetBool(ChargingParameter,_currentWeaponChargeAmount > 0 && value);
                }
                else if (movement == PawnFlag.IsStunned)
                {
                    if (value)
                    {
                        // Stun slows animation by setting TimeScale to RunMaxSpeed divided by 64,
                        // clamped to 0..1. For example, RunMaxSpeed 32 gives 0.5, and 64 or more
                        // gives 1, meaning no slowdown. Leaving stun restores 1.
                        var timeScale = Mathf.Clamp01(_gameSettings.PlayerSettings.RunMaxSpeed / PixelsPerUnit);
                        _animator.SetFloat(TimeScaleParameter, timeScale);
                    }
                    else
                    {
                        _animator.SetFloat(TimeScaleParameter, 1f);
                    }
                }
            }
        }

        private void OnActorVelocityChange(Vector2 velocity, bool isLocalPlayer)
        {
            if (_animator.isActiveAndEnabled)
            {
                // While grounded, the vertical speed magnitude drives landing. FallHeight is |vy|
                // / MaxFallVelocity, for example 6 / 12 = 0.5, and it is written only when nonzero
                // so the last value remains. The hard landing sound plays when |vy| reaches
                // HardLandingAudioVelocity.
                if (_grounded)
                {
                    var fallingForce = Mathf.Abs(velocity.y);
                    if (fallingForce > 0f)
                    {
                        _animator.SetFloat(FallHeightParameter, fallingForce / _gameSettings.AnimationSettings.MaxFallVelocity);
                    }

                    if (fallingForce >= _gameSettings.AnimationSettings.HardLandingAudioVelocity)
                    {
                        _audioService.Play(AudioEventType.SFX_HardLanding);
                    }
                }
                else
                {
                    // While airborne, Speed is |vx| / MaxHorizontalSpeed with no clamp, so 9 / 6
                    // gives 1.5.
                    var normalizedForce = Mathf.Abs(velocity.x);
                    _animator.SetFloat(SpeedParameter, normalizedForce / _gameSettings.AnimationSettings.MaxHorizontalSpeed);
                }
            }
        }

        private void OnPlayerAngleChanged(float angle)
        {
            // Cached before the enabled check so OnPawnAnimatorEnabled can reapply it.
            _angle = angle;
            if (_animator.isActiveAndEnabled)
            {
               _animator.SetFloat(AngleParameter, angle);
            }
        }
        
        private void OnPlayerInclineChanged(float angle)
        {
            // Cached like the angle, for replay on enable.
            _incline = angle;
            if (_animator.isActiveAndEnabled)
            {
               _animator.SetFloat(InclineParameter, angle);
            }
        }

        private void OnActorSpawned(bool isGhosted, bool isLocalPlayer, bool isInitialSpawn)
        {
            // Only ghosted spawns play the spawn trigger. Its incline and primary writes reach the
            // animator only, and the cached _incline and _primary keep their values.
            if (_animator.isActiveAndEnabled && isGhosted)
            {
                _animator.SetTrigger(SpawnParameter);
                _animator.SetFloat(InclineParameter, 0);
                _animator.SetBool(PrimaryParameter, true);
            }
        }

        private void OnPawnWeaponChangedSignal(bool primary, Weapon weapon, Data.WeaponVisualData weaponVisualData)
        {
            // Weapon state is cached only while the animator is active, so a change arriving while
            // disabled is not stored. OnPawnAnimatorEnabled then resets to primary and stance 0.
            if (_animator.isActiveAndEnabled)
            {
                _currentWeaponChargeAmount = weapon.ShootRelease;
                _primary = primary;
                _stanceID = weapon.WeaponType.StanceID;

                _animator.SetBool(PrimaryParameter, _primary);
                _animator.SetInteger(ChargeTimeParameter, _currentWeaponChargeAmount);
                _animator.SetInteger(StanceParameter, _stanceID);
                // RateOfFire is always written as 1, while Recoil comes from the weapon.
                _animator.SetFloat(RateOfFireParameter, 1);
                _animator.SetFloat(RecoilParameter, weapon.Recoil);
            }
        }

        #endregion
    }
}
