/*
 * Drives one navigation button in the omni menu: pressing it highlights the button and fires
 * NavSelectedSignal with its OmniNav value. Every button listens to that signal and clears its
 * highlight when a different nav is selected, so only the pressed one stays lit. All of them clear
 * when the menu state becomes Closed. Highlighting swaps the inherited image's sprite and shows or
 * hides a background image through its alpha.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public class OmniNavButton : SelectionButton, IInitialize
    {
        private NavSelectedSignal _navSelectedSignal;
        private OmniMenuStateSignal _omniStateSignal;
        [SerializeField] private OmniNav _nav;
        [SerializeField] private Image _backgroundActivatedImage;
    
        /// <summary>
        /// Alpha for the background image while active; SetInactive uses 0 to hide it.
        /// </summary>
        private readonly float _highlightAlpha = 1F;

        [Inject]
        public NavSelectedSignal NavSelectedSignal
        {
            get => _navSelectedSignal;
            set => _navSelectedSignal = value;
        }

        [Inject]
        public OmniMenuStateSignal OmniMenuStateSignal
        {
            get => _omniStateSignal;
            set => _omniStateSignal = value;
        }

        public void Initialize()
        {
            // Only logs; the listener is still added on the next line.
            if (_button == null)
            {
                LogError("Button reference is null. GameObject:D {0}", name);
            }

            _button.onClick.AddListener(ButtonPressedHandler);

            if (_backgroundActivatedImage == null)
            {
                LogError("Activated Sprite is null. GameObject: {0}", name);
            }

            // Handlers are registered only for injected signals, and OnDestroy unregisters them
            // under the same null checks.
            if (_navSelectedSignal == null)
            {
                LogError("NavSelectedSignal is null. GameObject: {0}", name);
            }
            else
            {
                _navSelectedSignal.Register(NavSelectedSignalHandler);
            }

            if (_omniStateSignal == null)
            {
                LogError("OmniMenuStateSignal is null. GameObject: {0}", name);
            }
            else
            {
                _omniStateSignal.Register(OmniStateSignalHandler);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _button.onClick.RemoveListener(ButtonPressedHandler);

            if (_navSelectedSignal != null)
            {
                _navSelectedSignal.UnRegister(NavSelectedSignalHandler);
            }

            if (_omniStateSignal != null)
            {
                _omniStateSignal.UnRegister(OmniStateSignalHandler);
            }

            _navSelectedSignal = null;
            _omniStateSignal = null;
        }
    
        private void NavSelectedSignalHandler(OmniNav nav)
        {
            // The pressed button receives its own signal too; a matching nav is skipped so it
            // keeps the highlight set just before firing.
            if (nav != _nav)
            {
                SetInactive();
            }
        }

        private void ButtonPressedHandler()
        {
            // Highlights first, then broadcasts, so the other buttons clear themselves in
            // response.
            SetActive();
            _navSelectedSignal.Fire(_nav);
        }

        private void OmniStateSignalHandler(OmniMenuState state)
        {
            // Only Closed resets the button; Open and CloseRequested leave the highlight as it is.
            if (state == OmniMenuState.Closed)
            {
                SetInactive();
            }
        }

        private void SetActive()
        {
            _image.sprite = _highlight;
            _backgroundActivatedImage.SetAlpha(_highlightAlpha);
        }

        private void SetInactive()
        {
            _image.sprite = _disable;

            _backgroundActivatedImage.SetAlpha(0.0F);
        }
    }
}
