/*
 * Drives one navigation tab: a press requests that its configured screen become active with a
 * scroll transition, and each menu change swaps its image between the highlight and disabled
 * sprites. Initialize must run after injection, because it registers with MenuChangedSignal,
 * subscribes the press handler and reads BuildSettings to hide tabs whose feature is switched off;
 * OnDestroy undoes the subscriptions and clears the injected references.
 */
using Source.Core.UI;
using SBM.DependencyInjection;
using Source.Game.UI.Signals;
using UnityEngine;
using Source.Core.Settings;

namespace Source.Game.UI.Menus
{
    public class MenusNavButton : SelectionButton, IInitialize
    {
        [Header("Nav Button Data")]
        [SerializeField] private ScreenId _menu;

        /// <summary>
        /// Reference the Menu View Signal.
        /// </summary>
        [Inject]
        public RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        public MenuChangedSignal MenuChangedSignal { get; set; }

        [Inject]
        public BuildSettings BuildSettings { get; set; }

        /// <summary>
        /// Register handlers and show the button only when its feature is enabled.
        /// </summary>
        public virtual void Initialize()
        {
            if (MenuChangedSignal != null)
            {
                MenuChangedSignal.Register(MenuChangeHandler);
            }
            ButtonPressed += PressedHandler;
          
            // Only these six screens are gated by a feature flag; a button for any other screen
            // keeps whatever active state it had in the scene.
            if (_menu == ScreenId.Home)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.PlayButton);
            }
            else if (_menu == ScreenId.Armory)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.Armory);
            }
            else if (_menu == ScreenId.Store)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.Store);
            }
            else if (_menu == ScreenId.Profile)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.Profile);
            }
            else if (_menu == ScreenId.Clan)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.Clan);
            }
            else if (_menu == ScreenId.Settings)
            {
                gameObject.SetActive(BuildSettings.FeatureSettings.Settings);
            }
        }

        /// <summary>
        /// Release of references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ButtonPressed -= PressedHandler;
            if (MenuChangedSignal != null)
            {
                MenuChangedSignal.UnRegister(MenuChangeHandler);
            }
            MenuChangedSignal = null;
            RequestActiveMenuSignal = null;
            BuildSettings = null;
        }

        /// <summary>
        /// Ignore deselect.
        /// </summary>
        public override void Deselect()
        {
        }

        /// <summary>
        /// Passes true as the third argument along with the scroll transition and this button's
        /// screen; with no injected signal the press does nothing.
        /// </summary>
        public void PressedHandler(SelectionButton button)
        {
            if (RequestActiveMenuSignal != null)
            {
                RequestActiveMenuSignal.Fire(ScreenTransitionType.Scroll, _menu, true);
            }
        }

        /// <summary>
        /// Change what sprite is used for our background. 
        /// </summary>
        /// <param name="data"></param>
        public void MenuChangeHandler(MenuChangeData data)
        {
            // A button with no screen assigned keeps its current sprite whatever the menu change.
            if(_menu == ScreenId.Invalid)
            {
                return;
            }

            // The lobby screen counts as the home tab, so the Home button lights up when the lobby
            // opens.
            var isActive = (data.NewScreen == ScreenId.Lobby && _menu == ScreenId.Home);
            // Highlighting only happens when the menu stack holds one screen; with a deeper stack
            // every nav button shows the disabled sprite, e.g. StackCount 2 with NewScreen Armory
            // leaves the Armory button disabled.
            if (data.StackCount == 1)
            {
                if(data.NewScreen == _menu || isActive)
                {
                    _image.sprite = _highlight;
                }
                else
                {
                    _image.sprite = _disable;
                }
            }
            else
            {
                _image.sprite = _disable;
            }
        }
    }
}
