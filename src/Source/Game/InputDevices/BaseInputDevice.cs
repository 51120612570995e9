/*
 * Base for an input device that turns gamepad and desktop reads into a PlayerInputState for the
 * local pawn, and relays pawn events to the weapon HUD signals. The constructor takes its signals
 * from InputDeviceSignals and registers handlers, which Dispose removes. Each frame LateTick
 * queues controller weapon switches, updates the aim angle and auto-turn, then calls the
 * subclass's TickImplementation. GetInput runs TickInput to refresh the state, then returns it
 * filtered by the weapon-switch fire delay, a one-shot perk flag and the empty-jetpack latch.
 * Input is gated by _enabled, which depends on in-game menus and reconnection; aiming, firing and
 * weapon switching need a pawn from OnLocalPlayerCreated.
 */
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.Settings;
using System.Collections;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public abstract class BaseInputDevice : IInputDevice, ILateTickable, System.IDisposable
    {
        #region Constants
        /// <summary>
        /// Angles in degrees that auto-turn snaps the pawn to: 180 faces left and 0 faces right.
        /// </summary>
        protected const float AngleLeft = 180.0f;
        protected const float AngleRight = 0.0f;
        /// <summary>
        /// Seconds after releasing controller fire before auto-turn may override the aim angle.
        /// </summary>
        protected const float AutoTurnDelay = 1.0f;
        #endregion

        #region Member Variables

        /// <summary>
        /// Reference to the logging system.
        /// </summary>
        protected ISBMLog _logger;

        /// <summary>
        /// Current state of the player input.
        /// </summary>
        protected PlayerInputState _currentState;

        protected GameplayInputSignal _gameplayInputSignal;
        protected LocalPawnCreatedSignal _localPlayerCreatedSignal;

        /// <summary>
        /// Reference to the local player.
        /// </summary>
        protected PawnFacade _localPlayer;
        private SetWeaponSelectionSignal _setWeaponSelectionSignal;

        protected InputDeviceSettings _settings;
        private UpdateWeaponFillSignal _updateWeaponFillSignal;
        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;
        private GameplayUIStateChangeSignal _gameplayStateChangedSignal;

        private InputDeviceSignals _inputDeviceSignals;

        protected ICoroutine _coroutineService;

        /// <summary>
        /// Real time since startup of the last confirmed weapon switch; GetInput blocks fire until
        /// WeaponSwitchFireDelay has passed from it.
        /// </summary>
        protected float _timeLastSwitchedWeapons;
        /// <summary>
        /// Set when fuel reaches zero, and cleared when fuel refills to 100 or the jetpack input is
        /// released, so holding the button after running dry keeps MoveUp false.
        /// </summary>
        protected bool _jetpackEmpty;
        private SBMCoroutine _switchWeaponRoutine;

        /// <summary>
        /// Master gate for input: false while an in-game menu is open or while reconnecting; most
        /// input reads are ANDed with it.
        /// </summary>
        protected bool _enabled;

        private bool _reconnecting;

        private ReconnectingSignal _reconnectingSignal;
        private ReconnectedSignal _reconnectedSignal;
        private SBMCoroutine _primaryCooldownCoroutine;
        private SBMCoroutine _secondaryCooldownCoroutine;
        protected UserSettingsData _userSettingsData;
        protected ControllerInput _controllerInput;
        protected Vector3 _direction;
        /// <summary>
        /// Time.time after which controller auto-turn may reset the angle; pushed forward on each
        /// fire release.
        /// </summary>
        protected float _autoTurnTime;
        protected MenuButtonPressedSignal _menuButtonPressedSignal;
        /// <summary>
        /// Previous and current frame states, used to detect the press edge of the desktop switch
        /// key and the release edge of controller fire.
        /// </summary>
        private bool _prevSwitchWeaponPressed;
        private bool _currentSwitchWeaponPressed;
        private bool _prevFirePressed;
        private bool _currentFirePressed;
        /// <summary>
        /// Set in LateTick when the controller switch button is pressed, then consumed and cleared
        /// by the next SwitchWeaponsImplementation.
        /// </summary>
        private bool _switchWeaponsQueued;
        /// <summary>
        /// Set by OnGameplayInput for ActivatePerk and reported once by GetInput, which then clears
        /// it.
        /// </summary>
        private bool _perkQueued;
        protected GameplayUIState _gameplayUIState;
        protected InGameMenusSignal _inGameMenusSignal;
        #endregion

        #region Public Properties
        public bool IsControllerConnected { get; protected set; }

        public float Angle => _currentState.Angle;

        public abstract bool IsFiring { get; }

        public abstract bool IsMoving { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// Stores dependencies, takes the signal objects from InputDeviceSignals and registers
        /// handlers; missing signals and services are logged rather than thrown. When inputSignals
        /// is null, the signals and _settings all stay null, so each later check logs its own
        /// error. The device starts enabled.
        /// </summary>
        public BaseInputDevice(ISBMLog logger, InputDeviceSettings inputDeviceSettings, PlayerInputState state,
            InputDeviceSignals inputSignals, ICoroutine coroutineService,
            ReconnectingSignal reconnectingSignal, ReconnectedSignal reconnectedSignal, UserSettingsData userSettingsData, ControllerInput controllerInput,
            MenuButtonPressedSignal menuButtonPressedSignal, InGameMenusSignal inGameMenusSignal)
        {
            _logger = logger;

            _currentState = state;
            _inputDeviceSignals = inputSignals;
            _coroutineService = coroutineService;
            _userSettingsData = userSettingsData;
            _controllerInput = controllerInput;
            _menuButtonPressedSignal = menuButtonPressedSignal;
            _inGameMenusSignal = inGameMenusSignal;

            if (_inputDeviceSignals != null)
            {
                _gameplayInputSignal = _inputDeviceSignals.GameplayInputSignal;
                _localPlayerCreatedSignal = _inputDeviceSignals.LocalPlayerCreatedSignal;
                _setWeaponSelectionSignal = _inputDeviceSignals.SetWeaponSelectionSignal;
                _settings = inputDeviceSettings;
                _updateWeaponFillSignal = _inputDeviceSignals.UpdateWeaponFillSignal;
                _weaponCooldownChangedSignal = _inputDeviceSignals.WeaponCooldownChangedSignal;
                _gameplayStateChangedSignal = _inputDeviceSignals.GetGameplayUIStateChange;
                _reconnectingSignal = reconnectingSignal;
                _reconnectedSignal = reconnectedSignal;
            }
            else
            {
                _logger.LogError("unable to get input signals!");
            }

            // Starts on the primary weapon.
            _currentState.IsSecondary = false;

            if (_gameplayInputSignal != null)
            {
                _gameplayInputSignal.Register(OnGameplayInput);
            }
            else
            {
                _logger.LogError("Gameplay input signal not found!");
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            }
            else
            {
                _logger.LogError("Local player created signal not valid!");
            }

            if (_setWeaponSelectionSignal == null)
            {
                _logger.LogError("Set weapon selected signal not found!");
            }

            if (_settings == null)
            {
                _logger.LogError("No settings found for input device!");
            }

            if (_updateWeaponFillSignal == null)
            {
                _logger.LogError("Update secondary filled signal not found!");
            }

            if (_weaponCooldownChangedSignal == null)
            {
                _logger.LogError("_weaponCooldownChangedSignal not found!");
            }

            if (_gameplayStateChangedSignal != null)
            {
                _gameplayStateChangedSignal.Register(OnGameplayUIStateChange);
            }
            else
            {
                _logger.LogError("Gameplay UI state change signal not found!");
            }

            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.Register(OnReconnecting);
            }
            else
            {
                _logger.LogError("_reconnectingSignal not found!");
            }

            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.Register(OnReconnected);
            }
            else
            {
                _logger.LogError("_reconnectedSignal not found!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("Coroutine service not found!");
            }
            if (_controllerInput != null)
            {
                // Seeds the connection flag, because ControllerConnected only reports later
                // changes.
                IsControllerConnected = _controllerInput.IsConnected;
                _controllerInput.ControllerConnected += OnControllerConnected;
            }
            else
            {
                _logger.LogError($"{nameof(_controllerInput)} not valid!");
            }

            if (_menuButtonPressedSignal == null)
            {
                _logger.LogError($"{nameof(_menuButtonPressedSignal)} is not valid");
            }

            if (_inGameMenusSignal != null)
            {
                _inGameMenusSignal.Register(OnInGameMenus);
            }
            else
            {
                _logger.LogError($"{nameof(_inGameMenusSignal)} not injected!");
            }

            _enabled = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Refreshes _currentState from the devices. Edge states are shifted first, so comparisons
        /// see the previous call's values. Movement is read even with no pawn, while fire, aim,
        /// weapon switch, perk and auto-turn timing need one. Without a controller, the desktop
        /// switch key toggles the weapon on its press edge; with one, the switch queued in LateTick
        /// is used.
        /// </summary>
        public virtual void TickInput()
        {
            _prevSwitchWeaponPressed = _currentSwitchWeaponPressed;
            _currentSwitchWeaponPressed = _userSettingsData.ControllerSetttings.DesktopButtons.SwitchWeapons.GetKey();

            _prevFirePressed = _currentFirePressed;
            _currentFirePressed = _controllerInput.Fire();

            MovementImplementation();
            if (_localPlayer != null)
            {
                if (_localPlayer.CanAim)
                {
                    CanAimFireImplementation();
                }
                else
                {
                    FireImplementation();
                }

                if (!IsControllerConnected)
                {
                    if (_enabled && _currentSwitchWeaponPressed && !_prevSwitchWeaponPressed)
                    {
                        OnGameplayInput(_currentState.IsSecondary ? GameplayInputType.SelectSecondary : GameplayInputType.SelectPrimary);
                    }
                }
                else
                {
                    SwitchWeaponsImplementation();
                }

                // Perk input is read only once the pawn's charge reaches 1.
                if (_localPlayer.PerkCharge >= 1.0f)
                {
                    PerkImplementation();
                }

                // Release edge of controller fire. For example, a release at Time.time 12.0 makes
                // auto-turn wait until after 13.0.
                if (IsControllerConnected && !_currentFirePressed && _prevFirePressed)
                {
                    _autoTurnTime = Time.time + AutoTurnDelay;
                }
            }
        }

        /// <summary>
        /// Checks the menu button, queues a controller switch press for the next TickInput, updates
        /// the aim angle while enabled and applies auto-turn. It then hands over to the subclass
        /// through TickImplementation.
        /// </summary>
        public virtual void LateTick()
        {
            MenuButtonImplementation();
            if (_controllerInput.SwitchWeapons())
            {
                _switchWeaponsQueued = true;
            }
            if (_localPlayer != null)
            {
                if (_enabled)
                {
                    CalculatePlayerAngleImplemntation();
                }

                // Auto-turn: with a controller, after the delay, and while neither aiming nor
                // firing, the pawn turns to face its movement direction. For example, Angle 45
                // with MoveLeft gives pointingLeft false, so the angle snaps to 180; Angle 200
                // with MoveLeft is left alone.
                if (IsControllerConnected && Time.time > _autoTurnTime && !_localPlayer.IsAiming && !_currentState.Fire)
                {
                    var playerLookingLeft = _currentState.MoveLeft;
                    var playerLookingRight = _currentState.MoveRight;

                    // Pawn angles in (90, 270] count as pointing left, so 90 itself counts as
                    // right and 270 as left.
                    var pointingLeft = _localPlayer.Angle > 90.0f && _localPlayer.Angle <= 270.0f;

                    if (playerLookingLeft && !pointingLeft || playerLookingRight && pointingLeft)
                    {
                        float targetAngle = playerLookingLeft ? AngleLeft : AngleRight;

                        // This logic is only important if we have a controller connected because otherwise we will overwrite
                        // the target angle when using keyboard and mouse
                        SetAngle(targetAngle);
                    }
                }
            }
            TickImplementation();
        }

        /// <summary>
        /// Per-frame hook for subclasses, called last in LateTick.
        /// </summary>
        protected abstract void TickImplementation();

        /// <summary>
        /// Unsubscribes the pawn events and every handler the constructor registered, then drops
        /// the references. The null checks cover a pawn never having been created and signals that
        /// were never found.
        /// </summary>
        public virtual void Dispose()
        {
            if (_localPlayer != null)
            {
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
                _localPlayer.PawnWeaponSwitched -= OnLocalPlayerWeaponSwitched;
                _localPlayer.PawnAmmoChanged -= OnLocalPlayerAmmoChanged;
                _localPlayer.PawnFuelChanged -= OnLocalPlayerFuelChanged;
                _localPlayer.PawnSpawned -= OnLocalPlayerPawnSpawned;
            }

            if (_gameplayInputSignal != null)
            {
                _gameplayInputSignal.UnRegister(OnGameplayInput);
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.UnRegister(OnLocalPlayerCreated);
            }

            if (_gameplayStateChangedSignal != null)
            {
                _gameplayStateChangedSignal.UnRegister(OnGameplayUIStateChange);
            }

            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.UnRegister(OnReconnecting);
            }

            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.UnRegister(OnReconnected);
            }

            if (_controllerInput != null)
            {
                _controllerInput.ControllerConnected -= OnControllerConnected;
            }

            if (_inGameMenusSignal != null)
            {
                _inGameMenusSignal.UnRegister(OnInGameMenus);
            }

            _logger = null;
            _gameplayInputSignal = null;
            _localPlayerCreatedSignal = null;
            _localPlayer = null;
            _setWeaponSelectionSignal = null;
            _settings = null;
            _updateWeaponFillSignal = null;
            _weaponCooldownChangedSignal = null;
            _coroutineService = null;
            _reconnectingSignal = null;
            _reconnectedSignal = null;
            _controllerInput = null;
            _inGameMenusSignal = null;
        }

        /// <summary>
        /// Subclasses show or hide their device-specific UI. It is called with false when a menu
        /// opens, when gameplay is not Spawned, or when a controller connects.
        /// </summary>
        public abstract void ShowDevice(bool visible = true);

        /// <summary>
        /// Ticks input and returns the state to apply this frame. Fire is held off until
        /// WeaponSwitchFireDelay has passed since the last switch: with a delay of 0.25 and a
        /// switch at 10.0, fire at 10.1 is dropped and fire at 10.3 passes. UsePerk is true once
        /// per queued perk, and MoveUp is forced false while the jetpack latch holds.
        /// </summary>
        public virtual PlayerInputState GetInput()
        {
            TickInput();
            var result = _currentState;
            result.Fire = result.Fire && (Time.realtimeSinceStartup - _timeLastSwitchedWeapons >= _settings.WeaponSwitchFireDelay);

            result.UsePerk = _perkQueued;
            _perkQueued = false;

            // Releasing the jetpack input clears the latch, so the next press may try again.
            if (!result.MoveUp)
            {
                _jetpackEmpty = false;
            }

            result.MoveUp = result.MoveUp && !_jetpackEmpty;

            return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the selected slot; does nothing without a living pawn.
        /// </summary>
        private void SwitchWeapons(bool primary)
        {
            if (_localPlayer == null || !_localPlayer.IsAlive)
            {
                return;
            }

            _currentState.IsSecondary = !primary;
        }

        /// <summary>
        /// Writes the same raw angle to the pawn and to the state, unlike
        /// CalculatePlayerAngleImplemntation, which converts the state's copy.
        /// </summary>
        protected void SetAngle(float angle)
        {
            _localPlayer.Angle = angle;
            _currentState.Angle = angle;
        }

        /// <summary>
        /// Each flag is false while disabled, whatever the controller reports.
        /// </summary>
        protected virtual void MovementImplementation()
        {
            _currentState.MoveLeft = _enabled && _controllerInput.MoveLeft();
            _currentState.MoveRight = _enabled && _controllerInput.MoveRight();
            _currentState.MoveUp = _enabled && _controllerInput.Jetpack();
            _currentState.MoveDown = _enabled && _controllerInput.MoveDown();
            _currentState.Dodge = _enabled && _controllerInput.Dodge();
        }

        /// <summary>
        /// Used when the pawn can aim. Here IsAiming is also gated by _enabled, whereas
        /// FireImplementation sets it from the stick alone.
        /// </summary>
        protected virtual void CanAimFireImplementation()
        {
            _currentState.Fire = _enabled && _controllerInput.Fire();
            _localPlayer.IsAiming = _enabled && _controllerInput.Aim() != Vector2.zero;
        }

        protected virtual void FireImplementation()
        {
            _currentState.Fire = _enabled && _controllerInput.Fire();
            _localPlayer.IsAiming = _controllerInput.Aim() != Vector2.zero;
        }

        /// <summary>
        /// A stick inside the fire deadzone yields zero from Aim, so the previous angle is kept
        /// rather than reset.
        /// </summary>
        protected virtual void CalculatePlayerAngleImplemntation()
        {
            _direction = _controllerInput.Aim().normalized;
            if (_direction != Vector3.zero)
            {
                _localPlayer.Angle = MathUtility.GetAngle(Vector2.up, _direction);
                _currentState.Angle = MathUtility.ConvertNeonToYUpAngle(_localPlayer.Angle);
            }
        }

        /// <summary>
        /// Raises ActivatePerk on the gameplay signal; OnGameplayInput, which is registered on that
        /// signal, turns it into _perkQueued.
        /// </summary>
        protected virtual void PerkImplementation()
        {
            if (_enabled && _controllerInput.UsePerk())
            {
                _gameplayInputSignal.Fire(GameplayInputType.ActivatePerk);
            }
        }

        /// <summary>
        /// Acts on a switch queued by LateTick. The queue is cleared even when disabled, so a press
        /// made in a menu is not replayed later.
        /// </summary>
        protected virtual void SwitchWeaponsImplementation()
        {
            if (_enabled && _switchWeaponsQueued)
            {
                OnGameplayInput(_currentState.IsSecondary ? GameplayInputType.SelectSecondary : GameplayInputType.SelectPrimary);
            }
            _switchWeaponsQueued = false;
        }

        /// <summary>
        /// The Start button raises the menu signal only with a controller connected, and never on
        /// the round-over screen.
        /// </summary>
        protected virtual void MenuButtonImplementation()
        {
            if (IsControllerConnected && _controllerInput.MenuSelect() &&
                _gameplayUIState != GameplayUIState.RoundOver)
            {
                _menuButtonPressedSignal.Fire();
            }
        }

        /// <summary>
        /// Handles both signal requests and local requests. Either select type toggles the weapon,
        /// because IsSecondary is passed as the primary flag: with IsSecondary true,
        /// SwitchWeapons(true) sets it false, and the other way round. Toggling is skipped while
        /// firing, and also when the secondary has no ammo unless the pawn carries the bomb.
        /// </summary>
        protected void OnGameplayInput(GameplayInputType gameplayInputType)
        {
            if (!_currentState.Fire)
            {
                if (_doesLocalHaveSecondaryAmmo || _localPlayer.IsCarryingBomb)
                {
                    if (gameplayInputType == GameplayInputType.SelectPrimary ||
                    gameplayInputType == GameplayInputType.SelectSecondary)
                        SwitchWeapons(_currentState.IsSecondary);
                }
            }

            if (gameplayInputType == GameplayInputType.ActivatePerk)
            {
                _perkQueued = true;
            }
        }

        /// <summary>
        /// Binds to the new pawn: subscribes to its events, reports both cooldown bars as full and
        /// assumes the secondary has ammo. Input is enabled only when no in-game menu is open. A
        /// null pawn clears the reference and logs an error.
        /// </summary>
        protected virtual void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;

            if (_localPlayer != null)
            {
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;
                _localPlayer.PawnWeaponSwitched += OnLocalPlayerWeaponSwitched;
                _localPlayer.PawnAmmoChanged += OnLocalPlayerAmmoChanged;
                _localPlayer.PawnFuelChanged += OnLocalPlayerFuelChanged;
                _localPlayer.PawnSpawned += OnLocalPlayerPawnSpawned;

                _weaponCooldownChangedSignal.Fire(true, 1.0f);
                _weaponCooldownChangedSignal.Fire(false, 1.0f);
                _doesLocalHaveSecondaryAmmo = true;
                _enabled = _inGameMenusSignal.InMenus == InGameMenuSignalType.None;
            }
            else
            {
                _logger.LogError("No local player found!");
            }
        }

        /// <summary>
        /// Empty hook for subclasses to react to the pawn spawning.
        /// </summary>
        protected virtual void OnLocalPlayerPawnSpawned(bool isGhosted)
        {
        }

        /// <summary>
        /// False after the secondary reports exactly 0 percent ammo; this blocks weapon toggling in
        /// OnGameplayInput.
        /// </summary>
        private bool _doesLocalHaveSecondaryAmmo = true;

        /// <summary>
        /// Forwards the fill to the HUD. When a weapon hits exactly zero, it restarts that weapon's
        /// cooldown animation, first stopping any run still in progress so only one per slot
        /// updates the bar.
        /// </summary>
        private void OnLocalPlayerAmmoChanged(bool primary, float percentage)
        {
            bool noAmmo = percentage == 0.0f;
            _updateWeaponFillSignal.Fire(primary, percentage);

            if (!primary)
            {
                _doesLocalHaveSecondaryAmmo = !noAmmo;
            }

            if (noAmmo)
            {
                if (primary)
                {
                    if (_primaryCooldownCoroutine != null && _primaryCooldownCoroutine.IsRunning)
                    {
                        _primaryCooldownCoroutine.Stop();
                    }
                    _primaryCooldownCoroutine = _coroutineService.SBMStartCoroutine(UpdateWeaponCooldown(primary));
                }
                else
                {
                    if (_secondaryCooldownCoroutine != null && _secondaryCooldownCoroutine.IsRunning)
                    {
                        _secondaryCooldownCoroutine.Stop();
                    }
                    _secondaryCooldownCoroutine = _coroutineService.SBMStartCoroutine(UpdateWeaponCooldown(primary));
                }
            }
        }

        /// <summary>
        /// Reports cooldown progress from 0 toward 1 once per frame, then reports 1 at the end. The
        /// weapon is captured at the start. The duration is re-read every frame and scaled by
        /// 0.001, so it is handled as milliseconds. For example, a secondary with ShootCooldown 500
        /// and multiplier 1 takes 0.5 s: at deltaTime 0.02, progress rises 0.04 per frame, about 25
        /// frames. A primary that is not one-shot multiplies by its Ammo.
        /// </summary>
        private IEnumerator UpdateWeaponCooldown(bool primary)
        {
            var weapon = primary ? _localPlayer.PrimaryWeapon : _localPlayer.SecondaryWeapon;
            var elapsed = 0.0f;
            while (elapsed < 1.0f)
            {
                _weaponCooldownChangedSignal.Fire(primary, elapsed);
                // Yields before computing progress, so the first report is 0.
                yield return null;

                float duration;

                if (weapon.WeaponType.IsPrimary && _localPlayer.HasOneShotWeapon)
                {
                    duration = (weapon.ShootInterval * _localPlayer.WeaponRegenMultiplier);
                }
                else if (weapon.WeaponType.IsPrimary && !_localPlayer.HasOneShotWeapon)
                {
                    duration = (weapon.Ammo * weapon.ShootCooldown * _localPlayer.WeaponRegenMultiplier);
                }
                else
                {
                    duration = (weapon.ShootCooldown * _localPlayer.WeaponRegenMultiplier);
                }

                elapsed += Time.deltaTime / (duration * 0.001f);
            }

            _weaponCooldownChangedSignal.Fire(primary, 1.0f);
        }

        /// <summary>
        /// Latch with hysteresis: only a near-zero value sets it and only a near-full 100 clears
        /// it, so values in between keep the previous state.
        /// </summary>
        private void OnLocalPlayerFuelChanged(float fuel)
        {
            if (fuel <= Mathf.Epsilon)
            {
                _jetpackEmpty = true;
            }

            if (fuel >= (100.0f - Mathf.Epsilon))
            {
                _jetpackEmpty = false;
            }
        }

        /// <summary>
        /// Applies a switch confirmed by the pawn, stamps the time that gates firing in GetInput
        /// and updates the HUD selection.
        /// </summary>
        private void OnLocalPlayerWeaponSwitched(bool primary, int weaponID)
        {
            SwitchWeapons(primary);
            _timeLastSwitchedWeapons = Time.realtimeSinceStartup;
            _setWeaponSelectionSignal.Fire(primary);
        }

        /// <summary>
        /// On despawn, reports a switch to primary with weapon id 0, stops both cooldown animations
        /// and clears fire. SwitchWeapons changes IsSecondary only while the pawn is alive, but the
        /// time stamp and the selection signal are set regardless.
        /// </summary>
        protected virtual void OnLocalPlayerDespawned()
        {
            OnLocalPlayerWeaponSwitched(true, 0);
            if (_primaryCooldownCoroutine != null && _primaryCooldownCoroutine.IsRunning)
            {
                _primaryCooldownCoroutine.Stop();
            }
            if (_secondaryCooldownCoroutine != null && _secondaryCooldownCoroutine.IsRunning)
            {
                _secondaryCooldownCoroutine.Stop();
            }
            _currentState.Fire = false;
        }

        /// <summary>
        /// The device UI is visible only while spawned with no in-game menu open.
        /// </summary>
        protected virtual void OnGameplayUIStateChange(GameplayUIState state)
        {
            _gameplayUIState = state;
            ShowDevice(_inGameMenusSignal.InMenus == InGameMenuSignalType.None && _gameplayUIState == GameplayUIState.Spawned);
        }

        /// <summary>
        /// _enabled needs both no open menu and no reconnection in progress.
        /// </summary>
        private void OnReconnecting()
        {
            _reconnecting = true;
            _enabled = _inGameMenusSignal.InMenus == InGameMenuSignalType.None && !_reconnecting;
        }

        private void OnReconnected()
        {
            _reconnecting = false;
            _enabled = _inGameMenusSignal.InMenus == InGameMenuSignalType.None && !_reconnecting;
        }

        /// <summary>
        /// The on-screen device is hidden while a controller is connected and shown again when it
        /// disconnects.
        /// </summary>
        private void OnControllerConnected(bool connected)
        {
            IsControllerConnected = connected;
            ShowDevice(!IsControllerConnected);
        }

        /// <summary>
        /// Recomputes _enabled from the menu state and reconnection, and hides the device while
        /// disabled.
        /// </summary>
        protected virtual void OnInGameMenus(InGameMenuSignalType menuType)
        {
            _enabled = _inGameMenusSignal.InMenus == InGameMenuSignalType.None && !_reconnecting;
            ShowDevice(_enabled);
        }
        #endregion
    }
}
