/*
 * Keyboard-and-mouse input device: each tick it polls the desktop Key bindings from user settings,
 * builds a virtual cursor from mouse deltas, and writes move, dodge, fire, aim and facing angle
 * into the shared player input state. Every gameplay override first checks IsControllerConnected
 * and hands off to the base device when a controller is attached, so only one of the two input
 * paths runs. TickInput refreshes the previous/current fire and switch-weapon flags before calling
 * base.TickInput, and the fire and switch overrides compare those pairs to detect presses and
 * releases. The mouse baseline is reset whenever the real cursor and the virtual one could
 * disagree: on construction, when the device is shown, when sensitivity changes, and on resume
 * from pause.
 */
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Game.Cameras;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public class DesktopInputDevice : BaseInputDevice
    {
        /// <summary>
        /// _mousePosition is a virtual cursor built by adding per-frame mouse deltas, not the raw
        /// Input.mousePosition. _previousMousePosition is the last raw sample, used to compute the
        /// next delta.
        /// </summary>
        protected ISceneCameras _sceneCameras;
        protected Transform _reticle;
        protected GameObject _reticleGameObject;
        protected Vector3 _localPlayerScreenPos;
        protected Vector3 _reticlePosition;
        protected Vector3 _mousePosition;
        protected Vector3 _previousMousePosition;

        protected ICameraController _cameraController;

        /// <summary>
        /// Each pair of prev/current flags holds one frame of history so presses and releases can
        /// be told apart from held keys.
        /// </summary>
        private bool _isMoving;
        private bool _isFiring;
        private bool _prevFireKeyPressed;
        private bool _currentFireKeyPressed;
        private bool _prevSwitchWeaponPressed;
        private bool _currentSwitchWeaponPressed;
        /// <summary>
        /// A dodge key-down seen in TickImplementation is latched here until MovementImplementation
        /// reads it and clears it.
        /// </summary>
        protected bool _dodgeQueued;

        private MouseSensitivityChangedSignal _mouseSensitivityChangedSignal;
        private ApplicationPausedSignal _applicationPausedSignal;
        private bool _cancelButtonPressed;

        public DesktopInputDevice(ISBMLog logger,
            InputDeviceSettings inputSettings,
            PlayerInputState playerInputState,
            ISceneCameras sceneCameras,
            Transform reticile,
            ICameraController cameraController,
            InputDeviceSignals inputDeviceSignals,
            ICoroutine coroutine,
            ReconnectingSignal reconnectingSignal,
            ReconnectedSignal reconnectedSignal,
            ControllerInput controllerInput,
            UserSettingsData userSettingsData,
            MouseSensitivityChangedSignal mouseSensitivityChangedSignal,
            ApplicationPausedSignal applicationPausedSignal,
            InGameMenusSignal inGameMenusSignal,
            MenuButtonPressedSignal menuButtonPressedSignal) :
            base(logger,
                inputSettings,
                playerInputState,
                inputDeviceSignals,
                coroutine,
                reconnectingSignal,
                reconnectedSignal,
                userSettingsData,
                controllerInput,
                menuButtonPressedSignal,
                inGameMenusSignal)
        {
            _sceneCameras = sceneCameras;
            _reticle = reticile;
            _cameraController = cameraController;
            _autoTurnTime = 0;
            _mouseSensitivityChangedSignal = mouseSensitivityChangedSignal;
            _applicationPausedSignal = applicationPausedSignal;

            // The reticle starts hidden and is only switched on later by ShowDevice. If no reticle
            // was passed, an error is logged and _reticleGameObject stays null.
            if (_reticle != null)
            {
                _reticleGameObject = _reticle.gameObject;
                _reticleGameObject.SetActive(false);
            }
            else
            {
                _logger.LogError("{0} not valid!", "_reticle");
            }

            if (_sceneCameras == null)
            {
                _logger.LogError("{0} reference not valid!", "_sceneCameras");
            }

            // Subscribing here resets the mouse baseline whenever sensitivity changes. The pause
            // handler below does the same when the application resumes.
            if (_mouseSensitivityChangedSignal != null)
            {
                _mouseSensitivityChangedSignal.Event += OnMouseSensitivityChangedSignal;
            }
            else
            {
                _logger.LogError("{0} reference not valid!", "_mouseSensitivityChangedSignal");
            }

            if (_applicationPausedSignal != null)
            {
                _applicationPausedSignal.Event += OnApplicationPaused;
            }
            else
            {
                _logger.LogError("{0} reference not set!", "_applicationPausedSignal");
            }

            // Confining the cursor keeps it inside the game window, so aiming deltas are not lost
            // at the screen edge.
            Cursor.lockState = CursorLockMode.Confined;
            // This seeds both the raw and the virtual position with the current cursor, so the
            // first computed delta is zero.
            ResetMousePosition();
            _isMoving = false;

            _isFiring = true;
        }

        public override bool IsFiring
        {
            get { return _isFiring; }
        }

        public override bool IsMoving
        {
            get { return _isMoving; }
        }

        public bool Cancel { get; set; }

        /// <summary>
        /// The ordering matters here: the prev/current flags must be refreshed before
        /// base.TickInput. Otherwise the fire and switch overrides would compare stale values and
        /// miss or repeat an edge.
        /// </summary>
        public override void TickInput()
        {
            _prevSwitchWeaponPressed = _currentSwitchWeaponPressed;
            _currentSwitchWeaponPressed = _userSettingsData.ControllerSetttings.DesktopButtons.SwitchWeapons.GetKey();

            _prevFireKeyPressed = _currentFireKeyPressed;
            _currentFireKeyPressed = _userSettingsData.ControllerSetttings.DesktopButtons.Fire.GetKey();

            base.TickInput();

            if (_settings.LogInput == true)
            {
                _logger.Log("State: {0} Cancel: {1}", _currentState, Cancel);
            }
        }

        /// <summary>
        /// Dodge is latched on key-down. The virtual cursor then moves by the raw delta, and the
        /// aim direction runs from the player's screen position to that cursor. For example, raw
        /// (100,100) then (110,95) gives a delta of (10,-5). With the player at (400,300) and the
        /// cursor at (500,300), _direction is (1,0,0).
        /// </summary>
        protected override void TickImplementation()
        {
            if (_userSettingsData.ControllerSetttings.DesktopButtons.Dodge.GetKeyDown() == true)
            {
                _dodgeQueued = true;
            }

            if (_localPlayer != null)
            {
                Vector3 currentMousePosition = Input.mousePosition;
                Vector3 mouseDelta = currentMousePosition - _previousMousePosition;
                
                _mousePosition.x += mouseDelta.x;
                _mousePosition.y += mouseDelta.y;
                _previousMousePosition = currentMousePosition;
                
                _localPlayerScreenPos = _cameraController.Camera.WorldToScreenPoint(_localPlayer.Position);
                // Both z values are zeroed so the direction is normalized in the screen plane
                // only, and the camera depth of the player does not tilt it.
                _localPlayerScreenPos.z = _mousePosition.z = 0;
                
                _direction = (_mousePosition - _localPlayerScreenPos).normalized;

                // The screen point is converted through the UI camera and its z is flattened. This
                // places the reticle in that camera's world space, directly under the virtual
                // cursor.
                _reticlePosition = _sceneCameras.UICamera.ScreenToWorldPoint(_mousePosition);
                _reticlePosition.z = 0;
                
                _reticle.position = _reticlePosition;
            }

            // With no controller, Cancel is true only on the frame the Menu key goes down. With a
            // controller, this method leaves Cancel at its last value.
            if (IsControllerConnected == false)
            {
                Cancel = _userSettingsData.ControllerSetttings.DesktopButtons.Menu.GetKeyDown();
            }
        }

        /// <summary>
        /// Dispose makes the system cursor visible again, detaches the pause handler, and drops the
        /// scene and camera references.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Cursor.visible = true;

            _applicationPausedSignal.Event -= OnApplicationPaused;
            _mouseSensitivityChangedSignal = null;

            _sceneCameras = null;
            _reticle = null;
            _cameraController = null;
            _reticleGameObject = null;
        }

        /// <summary>
        /// The system cursor and the reticle are shown as opposites. The reticle appears only when
        /// visible is true, the player is Spawned and no controller is connected. The mouse
        /// baseline is reset first so the reticle does not jump on reappearing.
        /// </summary>
        public override void ShowDevice(bool visible = true)
        {
            ResetMousePosition();
            Cursor.visible = !visible;
            _reticleGameObject.SetActive(visible == true &&
            _gameplayUIState == GameplayUIState.Spawned &&
            IsControllerConnected == false);
        }

        /// <summary>
        /// Visibility is decided from _inGameMenusSignal.InMenus. Outside menus but before the
        /// player has spawned, the system cursor is forced visible, because ShowDevice(true) would
        /// otherwise hide it with no reticle on screen.
        /// </summary>
        public virtual void ShowMouseInMenus(InGameMenuSignalType menuType)
        {
            ShowDevice(_inGameMenusSignal.InMenus == InGameMenuSignalType.None);

            if (_inGameMenusSignal.InMenus == InGameMenuSignalType.None && _gameplayUIState != GameplayUIState.Spawned)
            {
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Movement uses held-key state every frame. Each value is ANDed with _enabled, so
        /// disabling input clears it instead of leaving it stuck on.
        /// </summary>
        protected override void MovementImplementation()
        {
            if (IsControllerConnected == false)
            {
                _currentState.MoveLeft = _enabled &&
                                         _userSettingsData.ControllerSetttings.DesktopButtons.MoveLeft.GetKey();
                _currentState.MoveRight = _enabled &&
                                          _userSettingsData.ControllerSetttings.DesktopButtons.MoveRight.GetKey();
                _currentState.MoveUp = _enabled && _userSettingsData.ControllerSetttings.DesktopButtons.MoveUp.GetKey();
                _currentState.Dodge = _enabled && _dodgeQueued;
            }
            else
            {
                base.MovementImplementation();
            }
            
            // The queued dodge is cleared on both paths, so a keyboard dodge cannot fire later
            // after a controller takes over.
            _dodgeQueued = false;
        }

        /// <summary>
        /// This is the aim-then-release scheme: IsAiming is true while Fire is held, and Fire is
        /// true only on the frame it is released. For example, frames held, held, released give
        /// Fire false, false, true.
        /// </summary>
        protected override void CanAimFireImplementation()
        {
            if (IsControllerConnected == false)
            {
                _currentState.Fire = _enabled && (_currentFireKeyPressed == false && _prevFireKeyPressed == true);
                _localPlayer.IsAiming = _enabled && _currentFireKeyPressed == true;
            }
            else
            {
                base.CanAimFireImplementation();
            }
        }

        /// <summary>
        /// In this variant, Fire is true on every frame the key is held, with no release step.
        /// </summary>
        protected override void FireImplementation()
        {
            if (IsControllerConnected == false)
            {
                _currentState.Fire = _enabled && _currentFireKeyPressed == true;
            }
            else
            {
                base.FireImplementation();
            }
        }

        /// <summary>
        /// The angle is measured from the up vector to the mouse direction. It is stored on the
        /// player and, after conversion, in the input state.
        /// </summary>
        protected override void CalculatePlayerAngleImplemntation()
        {
            if (IsControllerConnected == false)
            {
                _localPlayer.Angle = MathUtility.GetAngle(Vector2.up, _direction);
                _currentState.Angle = MathUtility.ConvertNeonToYUpAngle(_localPlayer.Angle);
            }
            else
            {
                base.CalculatePlayerAngleImplemntation();
            }
        }

        /// <summary>
        /// Switching reacts only to the rising edge (pressed now, not before), so holding the key
        /// switches once. It asks for whichever weapon slot is not current according to
        /// IsSecondary.
        /// </summary>
        protected override void SwitchWeaponsImplementation()
        {
            if (IsControllerConnected == false)
            {
                if (_enabled == true && _currentSwitchWeaponPressed == true && _prevSwitchWeaponPressed == false)
                {
                    OnGameplayInput
                        (_currentState.IsSecondary ? GameplayInputType.PrimaryWeapon : GameplayInputType.SecondaryWeapon);
                }
            }
            else
            {
                base.SwitchWeaponsImplementation();
            }
        }

        /// <summary>
        /// Perks are ignored with no living local player. On the keyboard path, ActivatePerk is
        /// fired on every frame the key is held, because GetKey is used rather than GetKeyDown.
        /// </summary>
        protected override void PerkImplementation()
        {
            if (_localPlayer == null || _localPlayer.IsAlive == false)
            {
                return;
            }

            if (IsControllerConnected == false)
            {
                if (_enabled == true && _userSettingsData.ControllerSetttings.DesktopButtons.UsePerk.GetKey())
                {
                    _gameplayInputSignal.Fire(GameplayInputType.ActivatePerk);
                }
            }
            else
            {
                base.PerkImplementation();
            }
        }

        /// <summary>
        /// The menu signal is raised once per Menu key-down.
        /// </summary>
        protected override void MenuButtonImplementation()
        {
            if (IsControllerConnected == false)
            {
                if (_userSettingsData.ControllerSetttings.DesktopButtons.Menu.GetKeyDown())
                {
                    _menuButtonPressedSignal.Fire();
                }
            }
            else
            {
                base.MenuButtonImplementation();
            }
        }

        /// <summary>
        /// Setting both values to the real cursor makes the next frame's delta start from zero, so
        /// the virtual cursor re-syncs with the real one.
        /// </summary>
        protected void ResetMousePosition()
        {
            _previousMousePosition = Input.mousePosition;
            _mousePosition = Input.mousePosition;
        }

        private void OnMouseSensitivityChangedSignal(float horizontal, float vertical)
        {
            ResetMousePosition();
        }

        /// <summary>
        /// Visibility only changes when no in-game menu is open, so a state change cannot hide the
        /// cursor while a menu is up.
        /// </summary>
        protected override void OnGameplayUIStateChange(GameplayUIState state)
        {
            _gameplayUIState = state;

            if (_inGameMenusSignal.InMenus == InGameMenuSignalType.None)
            {
                ShowDevice(_gameplayUIState == GameplayUIState.Spawned);
            }
        }

        /// <summary>
        /// Only resuming resets the baseline. Otherwise, cursor movement made while paused would be
        /// added as one large delta.
        /// </summary>
        private void OnApplicationPaused(bool paused)
        {
            if (paused == false)
            {
                ResetMousePosition();
            }
        }

        /// <summary>
        /// The base handler runs first, and cursor and reticle visibility are then updated for the
        /// new menu state.
        /// </summary>
        protected override void OnInGameMenus(InGameMenuSignalType menuType)
        {
            base.OnInGameMenus(menuType);

            ShowMouseInMenus(menuType);
        }
    }
}
