/*
 * Reads gamepad state through GamePad and turns it into game actions, using the button map and
 * deadzones from InputDeviceSettings. VariableTick polls for any connected pad. On a change, it
 * raises ControllerConnected and swaps the event system between the desktop StandaloneInputModule
 * and the controller module this class added. Input devices poll the action methods each frame.
 */
using SBM;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ResourceServices;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.InputDevices
{
    public sealed class ControllerInput : IVariableTickable
    {
        public delegate void ControllerConnectedHandler(bool connected);
        public event ControllerConnectedHandler ControllerConnected;
        public bool IsConnected => _connected;
        /// <summary>
        /// True every frame when no target rate is set; otherwise true once per targetFrameRate
        /// frames, for example frames 1, 61 and 121 at 60.
        /// </summary>
        public bool ConditionalRate => Application.targetFrameRate == 0 || Time.frameCount % Application.targetFrameRate == 1;
        private const string MapFileName = "ControllerMap.dat";
        private bool _connected;
        private ISBMLog _logger;
        private ControllerMappings _controllerMap;
        private EventSystem _eventSystem;
        private StandaloneInputModule _desktopInputModule;
        private CarbonInput.CarbonInputModule _controllerInputModule;
        private InputDeviceSettings _inputSettings;
        /// <summary>
        /// Adds a controller UI input module to the event system, disabled until a pad connects.
        /// Loads the settings from resources when none were injected.
        /// </summary>
        public ControllerInput(ISBMLog logger, EventSystem eventSystem, InputDeviceSettings inputDeviceSettings, IResourceService resourceService)
        {
            _connected = false;
            _logger = logger;
            _eventSystem = eventSystem;
            _inputSettings = inputDeviceSettings;

            if (_eventSystem != null)
            {
                _desktopInputModule = _eventSystem.GetComponent<StandaloneInputModule>();
                _controllerInputModule = _eventSystem.gameObject.AddComponent<CarbonInput.CarbonInputModule>();
                _controllerInputModule.InvertHorizontal = false;
                _controllerInputModule.InvertVertical = false;
                _controllerInputModule.enabled = _connected;
            }
            else
            {
                _logger.LogError($"{nameof(_eventSystem)} was not injected!");
            }
            if (_inputSettings != null)
            {
                _controllerMap = _inputSettings.ControllerButtons;
            }
            else
            {
                _inputSettings = resourceService.GetAsset<InputDeviceSettings>("Settings/InputDeviceSettings");
                _controllerMap = _inputSettings.ControllerButtons;
            }
        }

        public void VariableTick()
        {
            bool connected = GamePad.AnyConnected();
            // XOR is true only when the connection state changed, so listeners and modules are
            // touched once per transition.
            if (_connected ^ connected)
            {
                _connected = connected;
                ControllerConnected?.Invoke(_connected);
                _desktopInputModule.enabled = !_connected;
                _controllerInputModule.enabled = _connected;
            }
        }

        public void Dispose()
        {
            // Removes the module this class added to the event system.
            GameObject.Destroy(_controllerInputModule);
            _logger = null;
            _controllerMap = null;
            _eventSystem = null;
            _inputSettings = null;
            _controllerInputModule = null;
        }

        #region Movement
        /// <summary>
        /// A stick axis past the movement deadzone counts as held. For example, with a deadzone of
        /// 0.3, LX at -0.5 moves left and LX at -0.2 does not.
        /// </summary>
        public bool MoveLeft()
        {
            return GamePad.GetAxis(CAxis.LX, PlayerIndex.Any) <= -_inputSettings.JoystickMovementDeadzone;
        }

        public bool MoveRight()
        {
            return GamePad.GetAxis(CAxis.LX, PlayerIndex.Any) >= _inputSettings.JoystickMovementDeadzone;
        }

        public bool MoveDown()
        {
            return GamePad.GetAxis(CAxis.LY, PlayerIndex.Any) <= -_inputSettings.JoystickMovementDeadzone;
        }
        #endregion

        #region Combat
        public bool Fire()
        {
            // Compares the mapped trigger axis with the fire deadzone, the same threshold Aim uses
            // for the right stick.
            return GamePad.GetAxis(_controllerMap.GameInput.Fire, PlayerIndex.Any) >= _inputSettings.JoystickFireDeadzone;
        }

        public bool FireReleased()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Released(_controllerMap.GameInput.Fire);
        }

        public Vector2 Aim()
        {
            var aim = GamePad.GetRightStick(PlayerIndex.Any);
            // A stick inside the deadzone returns zero, which callers treat as not aiming.
            aim = aim.magnitude > _inputSettings.JoystickFireDeadzone ? aim : Vector2.zero;
            return aim;
        }

        /// <summary>
        /// Either the mapped trigger or the left stick pushed up past the jetpack deadzone
        /// activates the jetpack.
        /// </summary>
        public bool Jetpack()
        {
            bool jetpack = GamePad.GetAxis(_controllerMap.GameInput.JetPack, PlayerIndex.Any) >= _inputSettings.JoystickJetpackDeadzone;
            if (!jetpack)
            {
                jetpack = GamePad.GetAxis(CAxis.LY, PlayerIndex.Any) >= _inputSettings.JoystickJetpackDeadzone;
            }
            return jetpack;
        }

        /// <summary>
        /// Uses the state's Pressed check, unlike Dodge and UsePerk, which read GetButton.
        /// </summary>
        public bool SwitchWeapons()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Pressed(_controllerMap.GameInput.SwitchWeapons);
        }

        public bool Dodge()
        {
            return GamePad.GetButton(_controllerMap.GameInput.Dodge, PlayerIndex.Any);
        }

        public bool MenuSelect()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Pressed(_controllerMap.GameInput.MenuSelect);
        }

        public bool UsePerk()
        {
            return GamePad.GetButton(_controllerMap.GameInput.UsePerk, PlayerIndex.Any);
        }

        public bool Accept()
        {
            var state = GamePad.GetState(PlayerIndex.Any);
            return state.Pressed(_controllerMap.MenuInput.Accept);
        }
        #endregion
    }
}
