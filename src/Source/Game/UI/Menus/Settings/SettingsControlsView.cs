/*
 * Connects the controls settings page to the stored UserSettingsData. Initialize loads each option
 * list, key binder and the sensitivity slider from the stored controller settings, and subscribes
 * to their change events. DelayedInitialize fires the current settings on the joystick signals and
 * creates the bind prompt and message under the UI root. A key edit runs from a KeyBinder's
 * EditKey through BindDesktopKey; the prompt's callback calls RemapKeys to free and store the key,
 * shows the result in KeyBindMessage and refreshes the binder. Dispose removes the subscriptions.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Game.InputDevices;
using System;
using System.Collections.Generic;
using Source.Core.Audio;
using Source.Game.UI.Menus.CustomGames;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class SettingsControlsView : SBMBehaviour, IInitialize, IDelayedInitialize, IDisposable
    {
        #region Data

        private UserSettingsData _userSettingsData;

        private ControllerInput _controllerInput;

        /// <summary>
        /// Used as the equality comparer of the lookup built in RemapKeys.
        /// </summary>
        private KeyActionComparer _keyActionComparer;
        
        /// <summary>
        /// Created by GeneratePrompts; BindDesktopKey needs it set before any key edit.
        /// </summary>
        private KeyBinderPrompt _bindPrompt = default;

        private KeyBindMessage _bindMessage = default;
        
        private UIRootController _uiRootController = default;

        /// <summary>
        /// Parent of the prompt and message, set by GeneratePrompts; Initialize creates prompts
        /// only when it is already set.
        /// </summary>
        private Transform _promptParents = default;

        private AdaptiveControllerSignal _adaptiveControllerSignal;

        private ShowVirtualControlsSignal _showVirtualControlsSignal;

        private VirtualJoystickLayoutSignal _virtualJoystickLayoutSignal;

        private MouseSensitivityChangedSignal _mouseSensitivityChangedSignal;

        /// <summary>
        /// Option lists use index 0 for the false setting and 1 for the true one, which matches "?
        /// 1 : 0" in Initialize and "option == 1" in the handlers.
        /// </summary>
        private static readonly List<string> VirtualJoystickOptions = new List<string> { "FIXED", "ADAPTIVE" };

        private static readonly List<string> ToggleOptions = new List<string> { "OFF", "ON" };

        private static readonly List<string> VirtualJoystickLayoutOptions = new List<string> { "LEFT HANDED", "RIGHT HANDED" };

        #endregion

        #region UI Refs

        [Header("Mobile")]
        [SerializeField] private IteratingListView _virtualJoystickOption = default;

        [SerializeField] private IteratingListView _hideJoystickOption = default;
        
        [SerializeField] private IteratingListView _virtualJoystickLayout = default;
 
        [SerializeField] private IteratingListView _hapticsOption = default;

        [Header("Controller")] 
        [SerializeField] private GameObject _controllerDisplayHeader = default;

        [SerializeField] private GameObject _controllerLayout = default;

        [Header("Desktop")]
        [SerializeField] private KeyBinder _moveUp = default;

        [SerializeField] private KeyBinder _moveLeft = default;

        [SerializeField] private KeyBinder _moveRight = default;
        
        [SerializeField] private KeyBinder _usePerk = default;
        
        [SerializeField] private KeyBinder _switchWeapons = default;
        
        [SerializeField] private KeyBinder _fire = default;
        
        [SerializeField] private KeyBinder _dodge = default;
        
        [SerializeField] private KeyBinder _menuButton = default;
        
        [SerializeField] private KeyBinder _selectButton = default;

        [SerializeField] private DescriptiveSlider _mouseXSensitivity = default;
        
         [Header("Other")]
        [SerializeField] private KeyBinderPrompt _bindPromptPrefab = default;

        [SerializeField] private KeyBindMessage _bindMessagePrefab = default;

        [SerializeField] private AudioEvent _selectAudioEvent = default;
        #endregion

        #region Dependency Injection

        /// <summary>
        /// These [Inject] and [DelayInject] setters only copy the supplied value into the backing
        /// field.
        /// </summary>
        [Inject] private UserSettingsData UserSettingsData { set { _userSettingsData = value; } }

        [Inject] private ControllerInput ControllerInput { set { _controllerInput = value; } }

        [DelayInject] private AdaptiveControllerSignal AdaptiveControllerSignal { set { _adaptiveControllerSignal = value; } }

        [DelayInject] private ShowVirtualControlsSignal ShowVirtualControlsSignal { set { _showVirtualControlsSignal = value; } }
        
        [DelayInject] private VirtualJoystickLayoutSignal VirtualJoystickLayoutSignal { set { _virtualJoystickLayoutSignal = value; } }

        [DelayInject] private UIRootController UIRootController { set { _uiRootController = value; } }

        [DelayInject] private MouseSensitivityChangedSignal MouseSensitivityChangedSignal { set { _mouseSensitivityChangedSignal = value; } }
        
        [DelayInject] private IAudioService AudioService { get; set; }

        [Inject] private MouseCursor MouseCursor { get; set; }

        #endregion


        /// <summary>
        /// Copies each stored setting into its control and subscribes a handler to each, so later
        /// player changes write straight back into UserSettingsData; Dispose removes the same
        /// handlers.
        /// </summary>
        public void Initialize()
        {
            _keyActionComparer = new KeyActionComparer();
            
            _controllerInput.ControllerConnected += OnControllerConnected;

            var controlSettings = _userSettingsData.ControllerSetttings;

            // Each bool setting becomes the starting index of its list; for example, HideControls
            // true starts the hide option on "ON".
            _hideJoystickOption.Init(OnHideJoystickOption, controlSettings.HideControls ? 1 : 0, ToggleOptions);
            _virtualJoystickOption.Init(OnVirtualJoystickOption, controlSettings.AdaptiveJoystick ? 1 : 0, VirtualJoystickOptions);
            _virtualJoystickLayout.Init(OnJoystickLayoutOption, controlSettings.RightHandedJoystick ? 1 : 0, VirtualJoystickLayoutOptions);
            _hapticsOption.Init(OnHapticsOption, controlSettings.Haptics ? 1 : 0, ToggleOptions);

            // The controller section starts out matching the current connection state and then
            // follows ControllerConnected.
            _controllerDisplayHeader.SetActive(_controllerInput.IsConnected);
            _controllerLayout.SetActive(_controllerInput.IsConnected);

            // Each binder shows its stored key and, on EditKey, calls the handler that starts
            // rebinding for its action.
            _moveUp.ConfigureKey(controlSettings.DesktopButtons.MoveUp);
            _moveUp.EditKey += OnEditMoveUp;
            _moveLeft.ConfigureKey(controlSettings.DesktopButtons.MoveLeft);
            _moveLeft.EditKey += OnEditMoveLeft;
            _moveRight.ConfigureKey(controlSettings.DesktopButtons.MoveRight);
            _moveRight.EditKey += OnEditMoveRight;
            _usePerk.ConfigureKey(controlSettings.DesktopButtons.UsePerk);
            _usePerk.EditKey += OnEditPerk;
            _switchWeapons.ConfigureKey(controlSettings.DesktopButtons.SwitchWeapons);
            _switchWeapons.EditKey += OnEditSwitchWeapons;
            _fire.ConfigureKey(controlSettings.DesktopButtons.Fire);
            _fire.EditKey += OnEditFire;
            _dodge.ConfigureKey(controlSettings.DesktopButtons.Dodge);
            _dodge.EditKey += OnEditDodge;
            _menuButton.ConfigureKey(controlSettings.DesktopButtons.Menu);
            _menuButton.EditKey += OnEditMenu;
            _selectButton.ConfigureKey(controlSettings.DesktopButtons.Select);
            _selectButton.EditKey += OnEditSelect;
            
            float sensitivity = _userSettingsData.ControllerSetttings.MouseSensitivity;
            _mouseXSensitivity.Value = sensitivity;
            _mouseXSensitivity.ValueChanged += MouseSensitivity;
        
            // _promptParents is only set by GeneratePrompts, so this runs only if that was called
            // before Initialize.
            if (_promptParents != null)
            {
                GeneratePrompts(_promptParents);
            }
        }

        /// <summary>
        /// Pushes the loaded joystick settings out on their signals so listeners start in step with
        /// storage; ?. skips any signal that was not injected. Prompts are then built under the
        /// root controller's Root2d when one is present.
        /// </summary>
        public void DelayedInitialize()
        {
            var controlSettings = _userSettingsData.ControllerSetttings;

            _adaptiveControllerSignal?.Fire(controlSettings.AdaptiveJoystick);
            _showVirtualControlsSignal?.Fire(controlSettings.HideControls);
            _virtualJoystickLayoutSignal?.Fire(controlSettings.RightHandedJoystick);

            if (_uiRootController != null)
            {
                GeneratePrompts(_uiRootController.Root2d);
            }
        }

        /// <summary>
        /// Unsubscribes every handler Initialize attached and drops the references it held.
        /// </summary>
        public void Dispose()
        {
            base.OnDestroy();

            _controllerInput.ControllerConnected -= OnControllerConnected;
            _moveUp.EditKey -= OnEditMoveUp;
            _moveLeft.EditKey -= OnEditMoveLeft;
            _moveRight.EditKey -= OnEditMoveRight;
            _usePerk.EditKey -= OnEditPerk;
            _switchWeapons.EditKey -= OnEditSwitchWeapons;
            _fire.EditKey -= OnEditFire;
            _dodge.EditKey -= OnEditDodge;
            _menuButton.EditKey -= OnEditMenu;
            _selectButton.EditKey -= OnEditSelect;
            _mouseXSensitivity.ValueChanged -= MouseSensitivity;

            _keyActionComparer = null;
            _controllerInput = null;
            _promptParents = null;
            _bindPrompt = null;
            _bindMessage = null;
            _adaptiveControllerSignal = null;
            _showVirtualControlsSignal = null;
            _virtualJoystickLayoutSignal = null;
            _mouseSensitivityChangedSignal = null;
        }

        /// <summary>
        /// Stores key for actionName and frees it from any other action that already held it,
        /// returning that action's name or an empty string. Example: MOVE UP holds W and FIRE is
        /// rebound to W. The lookup finds W under MOVE UP, sets its button to KeyCode.None,
        /// refreshes the MOVE UP binder, stores W as Fire and returns "MOVE UP". Rebinding FIRE to
        /// its own key matches only FIRE, so nothing is cleared and "" is returned.
        /// </summary>
        private string RemapKeys(Key key, string actionName)
        {
            DesktopButtons desktopButtons = _userSettingsData.ControllerSetttings.DesktopButtons;

            // Built fresh from the current bindings on each call; only these eight actions are
            // checked for a clash, and SELECT is not among them.
            Dictionary<Key, string> keyValuePair = new Dictionary<Key, string>(_keyActionComparer)
            {
                { desktopButtons.Dodge, "DODGE" },
                { desktopButtons.Fire, "FIRE" },
                { desktopButtons.Menu, "MENU" },
                { desktopButtons.MoveLeft, "MOVE LEFT" },
                { desktopButtons.MoveRight, "MOVE RIGHT" },
                { desktopButtons.MoveUp, "MOVE UP" },
                { desktopButtons.SwitchWeapons, "SWITCH WEAPONS" },
                { desktopButtons.UsePerk, "USE PERK" }
            };

            string oldAction = string.Empty;

            foreach (KeyValuePair<Key, string> pair in keyValuePair)
            {
                if (pair.Key.Equals(key) && pair.Value != actionName)
                {
                    // Assigning through pair.Key compiles only because Key is a reference type, so
                    // this clears the button on the same object that DesktopButtons holds.
                    pair.Key.Button = KeyCode.None;
                    oldAction = pair.Value;

                    UpdateKeyBinder(oldAction, pair.Key);
                }
            }

            // Action names here must match the strings used in the lookup, the OnEdit handlers and
            // UpdateKeyBinder; an unknown name is logged and nothing is stored.
            switch (actionName)
            {
                case "DODGE":
                    _userSettingsData.ControllerSetttings.DesktopButtons.Dodge = key;
                    break;
                case "FIRE":
                    _userSettingsData.ControllerSetttings.DesktopButtons.Fire = key;
                    break;
                case "MENU":
                    _userSettingsData.ControllerSetttings.DesktopButtons.Menu = key;
                    break;
                case "MOVE LEFT":
                    _userSettingsData.ControllerSetttings.DesktopButtons.MoveLeft = key;
                    break;
                case "MOVE RIGHT":
                    _userSettingsData.ControllerSetttings.DesktopButtons.MoveRight = key;
                    break;
                case "MOVE UP":
                    _userSettingsData.ControllerSetttings.DesktopButtons.MoveUp = key;
                    break;
                case "SWITCH WEAPONS":
                    _userSettingsData.ControllerSetttings.DesktopButtons.SwitchWeapons = key;
                    break;
                case "USE PERK":
                    _userSettingsData.ControllerSetttings.DesktopButtons.UsePerk = key;
                    break;
                case "SELECT":
                    _userSettingsData.ControllerSetttings.DesktopButtons.Select = key;
                    break;
                default:
                    LogError("Unable to assign action! {0}", actionName);
                    break;
            }

            return oldAction;
        }

        /// <summary>
        /// Opens the prompt for actionName and plays the select sound at once; the stored binding
        /// changes only when the prompt's callback runs with the key the player pressed.
        /// </summary>
        private void BindDesktopKey(string actionName, Key actionKey, KeyBinder binder)
        {
            _bindPrompt.ListenForInput(actionName, newKey =>
            {
                actionKey = newKey;
                // A non-empty result means the key was taken from another action, which switches
                // the message to its error form.
                string oldAction = RemapKeys(newKey, actionName);
                bool maped = !string.IsNullOrEmpty(oldAction);

                _bindMessage.ShowMessage(maped, actionName, newKey, oldAction);
                // Refreshed after RemapKeys so the binder shows the key now stored for this
                // action.
                UpdateKeyBinder(actionName, newKey);
            }); 

            AudioService?.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Finds the binder for an action name and redraws it with key; RemapKeys also uses it to
        /// show a cleared binding.
        /// </summary>
        private void UpdateKeyBinder(string actionName, Key key)
        {
            switch (actionName)
            {
                case "DODGE":
                    _dodge.ConfigureKey(key);
                    break;
                case "FIRE":
                    _fire.ConfigureKey(key);
                    break;
                case "MENU":
                    _menuButton.ConfigureKey(key);
                    break;
                case "MOVE LEFT":
                    _moveLeft.ConfigureKey(key);
                    break;
                case "MOVE RIGHT":
                    _moveRight.ConfigureKey(key);
                    break;
                case "MOVE UP":
                    _moveUp.ConfigureKey(key);
                    break;
                case "SWITCH WEAPONS":
                    _switchWeapons.ConfigureKey(key);
                    break;
                case "USE PERK":
                    _usePerk.ConfigureKey(key);
                    break;
                case "SELECT":
                    _selectButton.ConfigureKey(key);
                    break;
                default:
                    LogError("Unable to find key binder for {0}!", actionName);
                    break;
            }
        }

        /// <summary>
        /// Creates a new prompt and message under parent on each call and remembers parent; the
        /// false argument keeps their local layout relative to parent rather than their world
        /// position.
        /// </summary>
        internal void GeneratePrompts(Transform parent)
        {
            _promptParents = parent;
            _bindPrompt = Instantiate(_bindPromptPrefab, _promptParents, false);
            _bindMessage = Instantiate(_bindMessagePrefab, _promptParents, false);
        }

        /// <summary>
        /// Option 1 turns on the adaptive joystick. Choosing 0 (FIXED) also forces HideControls
        /// off, resets the hide list to "OFF" and fires that change. The hide option is shown only
        /// while the joystick is adaptive.
        /// </summary>
        private void OnVirtualJoystickOption(int option)
        {
            _userSettingsData.ControllerSetttings.AdaptiveJoystick = option == 1;

            if (option == 0)
            {
                _userSettingsData.ControllerSetttings.HideControls = false;
                _hideJoystickOption.SetIterator(0);
                _showVirtualControlsSignal?.Fire(_userSettingsData.ControllerSetttings.HideControls);
            }

            _hideJoystickOption.gameObject.SetActive(_userSettingsData.ControllerSetttings.AdaptiveJoystick);
            _adaptiveControllerSignal?.Fire(_userSettingsData.ControllerSetttings.AdaptiveJoystick);

            AudioService?.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Option 1 hides the controls; the new value goes straight to storage and to
        /// ShowVirtualControlsSignal.
        /// </summary>
        private void OnHideJoystickOption(int option)
        {
            _userSettingsData.ControllerSetttings.HideControls = option == 1;
            _showVirtualControlsSignal?.Fire(_userSettingsData.ControllerSetttings.HideControls);

            AudioService?.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Stores option 1 as right handed and fires the layout signal.
        /// </summary>
        private void OnJoystickLayoutOption(int option)
        {
            _userSettingsData.ControllerSetttings.RightHandedJoystick = option == 1;
            _virtualJoystickLayoutSignal?.Fire(_userSettingsData.ControllerSetttings.RightHandedJoystick);

            AudioService?.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Haptics is only stored; no signal is fired for it.
        /// </summary>
        private void OnHapticsOption(int option)
        {
            _userSettingsData.ControllerSetttings.Haptics = option == 1;

            AudioService?.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Each OnEdit handler reads the action's current key and starts a rebind under the action
        /// name that RemapKeys and UpdateKeyBinder expect.
        /// </summary>
        private void OnEditMoveUp()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.MoveUp;
            BindDesktopKey("MOVE UP", key, _moveUp);
        }

        private void OnEditMoveLeft()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.MoveLeft;
            BindDesktopKey("MOVE LEFT", key, _moveLeft);
        }

        private void OnEditMoveRight()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.MoveRight;
            BindDesktopKey("MOVE RIGHT", key, _moveRight);
        }

        private void OnEditPerk()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.UsePerk;
            BindDesktopKey("USE PERK", key, _usePerk);
        }

        private void OnEditSwitchWeapons()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.SwitchWeapons;
            BindDesktopKey("SWITCH WEAPONS", key, _switchWeapons);
        }

        private void OnEditFire()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.Fire;
            BindDesktopKey("FIRE", key, _fire);
        }

        private void OnEditDodge()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.Dodge;
            BindDesktopKey("DODGE", key, _dodge);
        }

        private void OnEditMenu()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.Menu;
            BindDesktopKey("MENU", key, _menuButton);
        }

        private void OnEditSelect()
        {
            Key key = _userSettingsData.ControllerSetttings.DesktopButtons.Select;
            BindDesktopKey("SELECT", key, _selectButton);
        }

        /// <summary>
        /// Shows or hides the controller header and layout as controllers connect or disconnect.
        /// </summary>
        private void OnControllerConnected(bool connected)
        {
            _controllerDisplayHeader.SetActive(connected);
            _controllerLayout.SetActive(connected);
        }
        
        /// <summary>
        /// Stores the slider value as the mouse sensitivity and fires it on the signal with 0 as
        /// the second argument.
        /// </summary>
        private void MouseSensitivity(float value)
        {
            var a = value;
            _userSettingsData.ControllerSetttings.MouseSensitivity = a;

            _mouseSensitivityChangedSignal?.Fire(value, 0f);
        }

        private const float ApplicationMin = 1f;
        private const float ApplicationMax = 100f;
        private const float HardwareMin = 1f;
        private const float HardwareMax = 20f;
    }

    /// <summary>
    /// Equality and hashing come straight from Key's own overrides, so two bindings clash in
    /// RemapKeys whenever Key.Equals says they match.
    /// </summary>
    internal class KeyActionComparer : IEqualityComparer<Key>
    {
        public bool Equals(Key x, Key y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(Key key)
        {
            return key.GetHashCode();
        }
    }
}
