/*
 * Shows the gameplay settings panel and pushes the saved user settings out to the rest of the game
 * through signals. Initialize builds the panel from a prefab, has its controls view generate
 * prompts under the menu root, then fires one signal per stored gameplay or controller value so
 * listeners start from the saved state. While the view is enabled it asks the chat menu to hide.
 * On destroy it fires the save signal before releasing every injected reference.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Game.Objects;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Chat;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.GenericSignals;
using Source.Game.InputDevices;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Navigation;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class GameplaySettingsView : SBMBehaviour, IInitialize
    {
        private NavigationBarSignal _navigationBarSignal;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private GameObject _settingsViewPrefab;

        [SerializeField]
        private Transform _menuRoot;

        /// <summary>
        /// Live copy of _settingsViewPrefab made in Initialize; the controls view is looked up
        /// inside this copy, not in the prefab asset.
        /// </summary>
        private GameObject _settingsPanel;

        private UserSettingsData _userSettingsData;
        private ShowDamageNumberSignal _showDamageNumbersSignal;
        private ShowHUDSignal _showHUDSignal;
        private ShowGoreSignal _showGoreSignal;
        private ShowImmersionModeSignal _showImmersionModeSignal;
        private ShowAliasSignal _showAliasSignal;
        private SettingsControlsView _settingsControlView;
        private AdaptiveControllerSignal _adaptiveControllerSignal;
        private ShowVirtualControlsSignal _showVirtualControlsSignal;
        private VirtualJoystickLayoutSignal _virtualJoystickLayoutSignal;
        private SaveUserSettingsSignal _saveUserSettingsSignal;
        private HideChatMenuSignal _hideChatMenuSignal;
        private FrameRateChangedSignal _frameRateChangedSignal;

        /// <summary>
        /// Each dependency arrives through a private write-only property whose setter only stores
        /// it in the matching field, so the rest of the class reads the fields directly.
        /// </summary>
        [Inject]
        private NavigationBarSignal NavigationBarSignal
        {
            set { _navigationBarSignal = value; }
        }

        [Inject]
        private UserSettingsData UserSettingsData
        {
            set { _userSettingsData = value; }
        }

        [Inject]
        private ShowDamageNumberSignal ShowDamageNumberSignal
        {
            set { _showDamageNumbersSignal = value; }
        }

        [Inject]
        private ShowHUDSignal ShowHUDSignal
        {
            set { _showHUDSignal = value; }
        }

        [Inject]
        private ShowGoreSignal ShowGoreSignal
        {
            set { _showGoreSignal = value; }
        }

        [Inject]
        private ShowImmersionModeSignal ShowImmersionModeSignal
        {
            set { _showImmersionModeSignal = value; }
        }

        [Inject]
        private ShowAliasSignal ShowAliasSignal
        {
            set { _showAliasSignal = value; }
        }

        [Inject]
        private AdaptiveControllerSignal AdaptiveControllerSignal
        {
            set { _adaptiveControllerSignal = value; }
        }

        [Inject]
        private ShowVirtualControlsSignal ShowVirtualControlsSignal
        {
            set { _showVirtualControlsSignal = value; }
        }

        [Inject]
        private VirtualJoystickLayoutSignal VirtualJoystickLayoutSignal
        {
            set { _virtualJoystickLayoutSignal = value; }
        }

        [Inject]
        private SaveUserSettingsSignal SaveUserSettingsSignal
        {
            set { _saveUserSettingsSignal = value; }
        }

        [Inject]
        private HideChatMenuSignal HideChatMenuSignal
        {
            set { _hideChatMenuSignal = value; }
        }

        [Inject]
        private FrameRateChangedSignal FrameRateChangedSignal
        {
            set { _frameRateChangedSignal = value; }
        }

        public void Initialize()
        {
            _settingsPanel = Instantiate(_settingsViewPrefab);
            // Passing false as worldPositionStays keeps the prefab's local position, rotation and
            // scale relative to the new parent instead of preserving its world placement, so the
            // panel's own layout applies under this object.
            _settingsPanel.transform.SetParent(_transform, false);
            _settingsPanel.gameObject.SetActive(true);
            // The true argument also searches inactive children, so the controls view is found
            // even under a disabled object in the prefab; if there is none the result is null and
            // the next line throws.
            _settingsControlView = _settingsPanel.GetComponentInChildren<SettingsControlsView>(true);
            _settingsControlView.GeneratePrompts(_menuRoot);
            _backgroundImage.enabled = false;

            // Without injected settings the panel still opens, but no signal fires, so listeners
            // keep whatever state they already had.
            if (_userSettingsData != null)
            {
                GameplaySettingsData gameplaySettingsData = _userSettingsData.GameplaySettingsData;
                ControlsSettingData controlSettings = _userSettingsData.ControllerSetttings;
                // Each stored value is sent once through its signal so damage numbers, HUD, gore,
                // controls layout and frame rate match the saved choices as soon as the panel
                // exists; this class sends no later changes.
                _showDamageNumbersSignal.Fire(gameplaySettingsData.DamageNumbers);
                _showHUDSignal.Fire(gameplaySettingsData.ShowHUD);
                _showGoreSignal.Fire(gameplaySettingsData.ShowGore);
                _showImmersionModeSignal.Fire(gameplaySettingsData.ImmersionMode);
                _showAliasSignal.Fire(gameplaySettingsData.PlayerNames);
                _adaptiveControllerSignal.Fire(controlSettings.AdaptiveJoystick);
                _showVirtualControlsSignal.Fire(controlSettings.HideControls);
                _virtualJoystickLayoutSignal.Fire(controlSettings.RightHandedJoystick);
                _frameRateChangedSignal.Fire(gameplaySettingsData.FPS);
            }
        }

        private void OnEnable()
        {
            // The null-conditional skips the call when the signal was never injected; true hides
            // the chat menu here and OnDisable undoes it with false.
            _hideChatMenuSignal?.Fire(true);
        }

        private void OnDisable()
        {
            _hideChatMenuSignal?.Fire(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Save is fired before the fields are cleared, since nulling _saveUserSettingsSignal
            // first would turn this call into a no-op.
            _saveUserSettingsSignal?.Fire();
            _navigationBarSignal = null;
            _userSettingsData = null;
            _showDamageNumbersSignal = null;
            _showHUDSignal = null;
            _showGoreSignal = null;
            _showImmersionModeSignal = null;
            _showAliasSignal = null;
            _settingsControlView = null;
            _adaptiveControllerSignal = null;
            _showVirtualControlsSignal = null;
            _virtualJoystickLayoutSignal = null;
            _saveUserSettingsSignal = null;
            _hideChatMenuSignal = null;
            _frameRateChangedSignal = null;
        }
    }
}
