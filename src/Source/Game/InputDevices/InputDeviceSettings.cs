/*
 * ScriptableObject asset holding default desktop and controller bindings plus input tuning values,
 * all exposed read-only. DesktopInputDevice passes it to its base class and checks LogInput
 * through _settings in TickInput to decide whether to log state each tick.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class InputDeviceSettings : ScriptableObject
    {
        #region Fields

        /// <summary>
        /// Assigned in the inspector. The properties have no setters, so code cannot change these
        /// values at runtime through this class.
        /// </summary>
        [SerializeField] private DesktopButtons _desktopButtons;
        [SerializeField] private ControllerMappings _controllerButtons;
        /// <summary>
        /// When true, DesktopInputDevice.TickInput logs the current input state and Cancel on every
        /// tick.
        /// </summary>
        [SerializeField] private bool _logInput;
        /// <summary>
        /// Range only limits the inspector slider to 0 to 1. Each deadzone defaults to 0.4.
        /// </summary>
        [Range(0.0f, 1f)] [SerializeField] private float _joystickMovementDeadzone = 0.4f;
        [Range(0.0f, 1f)] [SerializeField] private float _joystickJetpackDeadzone = 0.4f;
        [Range(0.0f, 1f)] [SerializeField] private float _joystickFireDeadZone = 0.4f;
        /// <summary>
        /// The remaining timing values have no Range attribute, so only their defaults are given
        /// here. MinAutoFireTime defaults below MaxAutoFireTime (0.1 versus 0.5).
        /// </summary>
        [SerializeField] private float _weaponSwitchFireDelay = 0.25f;
        [SerializeField] private float _minAutoFireTime = 0.1f;
        [SerializeField] private float _maxAutoFireTime = 0.5f;
        [SerializeField] private float _dodgeInterval = 0.2f;

        #endregion

        #region Properties

        public DesktopButtons DesktopButtons
        {
            get { return _desktopButtons; }
        }

        public ControllerMappings ControllerButtons
        {
            get { return _controllerButtons; }
        }

        public bool LogInput
        {
            get { return _logInput; }
        }

        public float JoystickMovementDeadzone
        {
            get { return _joystickMovementDeadzone; }
        }

        public float JoystickJetpackDeadzone
        {
            get { return _joystickJetpackDeadzone; }
        }

        public float JoystickFireDeadzone
        {
            get { return _joystickFireDeadZone; }
        }

        public float WeaponSwitchFireDelay
        {
            get { return _weaponSwitchFireDelay; }
        }

        public float MinAutoFireTime
        {
            get { return _minAutoFireTime; }
        }

        public float MaxAutoFireTime
        {
            get { return _maxAutoFireTime; }
        }

        public float DodgeInterval
        {
            get { return _dodgeInterval; }
        }

        #endregion
    }
}
