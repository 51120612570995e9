/*
 * Creates the settings panel from a prefab under this menu's transform when the view wakes, and
 * shows that panel each time the menu transitions in.
 */
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class MenuSetingsView : MenuView
    {
        [SerializeField] private GameObject _settingsPanelPrefab = default;

        private GameObject _settingsPanel;
        
        protected override void Awake()
        {
            base.Awake();

            if (_settingsPanelPrefab != null)
            {
                _settingsPanel = Instantiate(_settingsPanelPrefab);
                _settingsPanel.transform.Parent(_transform);
            }
            else
            {
                LogError("Settings panel prefab reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Relies on Awake having instantiated the panel; the menu context is not used.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            _settingsPanel.SetActive(true);
        }
    }
}
