/*
 * Makes a tab button show its panel while selected and hide it when deselected; a tab flagged as
 * menus-only hides itself outside the menus scene.
 */
using SBM;
using UnityEngine;
using Source.Core.UI;
using Source.Core.Scenes;
using Source.Game.UI.Menus.CustomGames;
using UnityEngine.SceneManagement;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class SettingsTabButton : SelectionButton
    {
        [SerializeField] private GameObject _panel = default;

        public SettingTabType SettingTabType => _type;

        [SerializeField] private SettingTabType _type = default;

        [SerializeField] private bool _disableInGameplay;

        protected override void Awake()
        {
            base.Awake();

            if (_disableInGameplay)
            {
                // Checked once in Awake against the active scene; for example, when opened from a
                // gameplay scene the tab never appears.
                bool inMenus = SceneManager.GetActiveScene().name == SceneNames.Menus;

                if (!inMenus)
                    gameObject.SetActive(false);
            }
        }

        public override void Select()
        {
            base.Select();
            _panel.SetActive(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            _panel.SetActive(false);
        }
    }
}
