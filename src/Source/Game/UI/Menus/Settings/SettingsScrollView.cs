/*
 * Drives the settings tab list, selecting or deselecting each SettingsTabButton, and asks for the
 * user settings to be saved whenever the view is disabled.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.UI;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class SettingsScrollView : SelectionScrollView<SettingsTabButton>, IInitialize
    {
        #region Dependency Injection
        [Inject] private SaveUserSettingsSignal SaveUserSettingsSignal { set { _saveUserSettingsSignal = value; } }
        #endregion

        private SaveUserSettingsSignal _saveUserSettingsSignal;
        
        public void Initialize()
        {
        }

        /// <summary>
        /// Unity calls OnDisable before OnDestroy, so a save is also requested when the view is
        /// destroyed; without an injected signal nothing happens.
        /// </summary>
        private void OnDisable()
        {   
            if (_saveUserSettingsSignal == null)
                return;
            
            _saveUserSettingsSignal.Fire();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _saveUserSettingsSignal = null;
        }

        protected override void UpdateSelection(SettingsTabButton button, bool enabled = true)
        {
            if (enabled)
            {
                button.Select();
            }
            else
            {
                button.Deselect();
            }
        }
    }
}
