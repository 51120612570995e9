using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using SBM;
using SBM.Tickers;

using Source.Game.UI.Menus.Settings;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// MonoBehaviour that holds the Cozy Bar UI Elements.
    /// </summary>
    public sealed class CozyBarView : SBMBehaviour, IDisposable, IVariableTickable
    {
        #region Delegates and Events

        /// <summary>
        /// Handler delegate for CozyBarView Events.
        /// </summary>
        public delegate void CozyBarPressedHandler();
        /// <summary>
        /// Occurs when Cozy Bar is Visible and player selects it with the mouse, touch or controller.
        /// </summary>
        public event CozyBarPressedHandler CozyBarPressed;

        #endregion // Delegates and Events

        #region Fields

        [SerializeField]
        private RectTransform _panel;

        [SerializeField]
        private TMP_Text _titleText;

        [SerializeField]
        private Image _titleImage;

        [SerializeField]
        private TMP_Text _subtitleText;
        
        [SerializeField]
        private GameObject _minibarContent;

        [SerializeField]
        private TMP_Text _minibarText;

        [SerializeField]
        private float _showHideDuration;

        [SerializeField]
        private Transform _hiddenLocator;

        [SerializeField]
        private Transform _shownLocator;

        [SerializeField]
        private PressedButton _button;

        private UserSettingsData _userSettingsData;

        private SBMCoroutine _showCoroutine;
        private SBMCoroutine _hideCoroutine;
        private SBMCoroutine _waitForTimeoutRoutine;

        /// <summary>
        /// Set true when showing starts and false only when the hide animation ends, so the bar
        /// keeps ticking while it slides out.
        /// </summary>
        private bool _visible;
        private bool _interactable;

        #endregion // Serialized Fields

        #region Public Properties

        /// <summary>
        /// Property that represents if the Cozy Bar is Active.
        /// </summary>
        public bool Visible => _visible;

        /// <summary>
        /// Tickable property, the bar only ticks while it is visible.
        /// </summary>
        public bool ConditionalRate => _visible;

        #endregion // Properties

        #region Monobehaviour

        /// <summary>
        /// Monobehaviour override.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // starts out hidden.
            if (_panel != null)
            {
                // Starting at the hidden locator lets the first show slide in from there. An
                // inactive panel also makes Hide return early until the bar has been shown.
                if (_hiddenLocator != null)
                {
                    _panel.localPosition = _hiddenLocator.localPosition;
                }
                _panel.gameObject.SetActive(false);
            }

            // bind an action to the main button of the Cozy Bar
            if (_button != null)
            {
                // Unsubscribed again in Dispose.
                _button.PointerDown += OnPointerDown;
            }
        }
        #endregion // Monobehaviour

        #region Variable Tickable

        /// <summary>
        /// Tickable method that executes every frame.
        /// </summary>
        public void VariableTick()
        {
            // handle keyboard input
            if (_interactable && _userSettingsData != null && _userSettingsData.ControllerSetttings.DesktopButtons.Select.GetKeyDown())
            {
                // Keyboard Select goes through the same handler as a pointer press.
                OnPointerDown();
            }
        }
        #endregion // Variable Tickable
        #region Public Methods

        /// <summary>
        /// Dispose method that removes all event listeners.
        /// </summary>
        public void Dispose()
        {
            // remove events.
            if(_button != null)
            {
                _button.PointerDown -= OnPointerDown;
            }
        }

        /// <summary>
        /// Public method used to set references to the UserSettingsData through dependency injection.
        /// </summary>
        /// <param name="userSettingsData">Ref to the UserSettingsData.</param>
        public void SetUserSettings(UserSettingsData userSettingsData)
        {
            _userSettingsData = userSettingsData;
        }

        /// <summary>
        /// Public method used to show the Cozy Bar without an imge displayed.
        /// </summary>
        /// <param name="title">Main UI text.</param>
        /// <param name="subtitle">Secondary UI text.</param>
        public void Show(string title, string subtitle, string minibar = null)
        {
            if (_titleImage != null)
            {
                _titleImage.gameObject.SetActive(false);
            }

            // Text is applied even when Show returns early because the bar is already up, so
            // calling again just refreshes the content.
            SetText(title, subtitle, minibar);
            Show();
        }

        /// <summary>
        /// Public method used to show the Cozy Bar with an icon assiciated with the UI.
        /// </summary>
        /// <param name="titleSprite">Sprite that is displayed in the UI.</param>
        /// <param name="title">Main UI text.</param>
        /// <param name="subtitle">Secondary UI text.</param>
        public void Show(Sprite titleSprite, string title, string subtitle, string minibar = null)
        {
            if (_titleImage != null)
            {
                // A null sprite hides the image rather than showing an empty one.
                _titleImage.gameObject.SetActive(titleSprite != null);
                _titleImage.sprite = titleSprite;
            }

            SetText(title, subtitle, minibar);
            Show();
        }

        /// <summary>
        /// Public method used to hide the Cozy Bar.
        /// </summary>
        public void Hide()
        {
            // dont stop the hide co-routine.
            if(_hideCoroutine != null && _hideCoroutine.IsRunning)
            {
                // A hide already in progress is left to finish.
                return;
            }

            // dont stop if we arent active
            if(!_panel.gameObject.activeSelf)
            {
                // An inactive panel means the bar is already hidden.
                return;
            }

            if (_showCoroutine != null && _showCoroutine.IsRunning)
            {
                // Stopping the show lets the hide slide from wherever the panel currently is.
                _showCoroutine.Stop();
            }

            _hideCoroutine = SBMStartCoroutine(HideCoroutine());
        }

        /// <summary>
        /// Public method used to set the Cozy Bar as being interactable.
        /// </summary>
        /// <remarks>
        /// Can be set internally too.
        /// </remarks>
        /// <param name="show">Whether the bar is interactable.</param>
        public void SetInteractable(bool show)
        {
            _interactable = show;
        }
        #endregion // Public Methods

        #region Private Methods

        // animates the Cozy Bar onto the screen.
        private void Show()
        {
            // dont stop the show co-routine.
            if (_showCoroutine != null && _showCoroutine.IsRunning)
            {
                // Repeated calls during the show animation are ignored.
                return;
            }

            // dont stop if we are already visible
            if (_panel.gameObject.activeSelf && (_hideCoroutine == null || !_hideCoroutine.IsRunning))
            {
                // Already fully shown with no hide pending, so there is nothing to do.
                return;
            }

            if (_hideCoroutine != null && _hideCoroutine.IsRunning)
            {
                // Interrupting a hide reverses the slide from the panel's current position.
                _hideCoroutine.Stop();
            }

            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }

            _visible = true;
            _showCoroutine = SBMStartCoroutine(ShowCoroutine());
        }

        // sets the text mesh pros text.
        private void SetText(string title, string subtitle, string minibar)
        {
            if (_titleText != null)
            {
                _titleText.text = title;
            }

            if (_subtitleText != null)
            {
                _subtitleText.text = subtitle;
            }

            // A null or empty minibar makes the bar non-interactable and hides the minibar
            // content. SetInteractable can override this afterwards.
            _interactable = !String.IsNullOrEmpty(minibar);
            _minibarContent?.SetActive(_interactable);
            if (_minibarText != null)
            {
                _minibarText.text = minibar;
            }
        }

        // monobehaviour co-routine that runs during the show animation.
        private System.Collections.IEnumerator ShowCoroutine()
        {
            if (_hiddenLocator != null && _shownLocator && _panel != null)
            {
                float timer = 0.0f;

                while (_panel.localPosition != _shownLocator.localPosition)
                {
                    // Lerps from the current position, so each frame covers a growing fraction of
                    // the remaining distance. With a duration of 0.5 s, at timer 0.25 the panel
                    // moves halfway to the target. Once timer reaches the duration the fraction
                    // clamps to 1, the panel lands exactly on the locator and the loop ends.
                    Vector3 newPos = Vector3.Lerp(_panel.localPosition, _shownLocator.localPosition, timer / _showHideDuration);
                    _panel.localPosition = newPos;
                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            // Cleared so the Show and Hide checks see no animation running.
            _showCoroutine = null;
        }

        // moobehaviour co-routine that run during the hide animation.
        private System.Collections.IEnumerator HideCoroutine()
        {
            if (_hiddenLocator != null && _shownLocator && _panel != null)
            {
                float timer = 0.0f;

                while (_panel.localPosition != _hiddenLocator.localPosition)
                {
                    Vector3 newPos = Vector3.Lerp(_panel.localPosition, _hiddenLocator.localPosition, timer / _showHideDuration);
                    _panel.localPosition = newPos;
                    timer += Time.deltaTime;
                    yield return null;
                }

                // hide the panel once the animation completes.
                _panel.gameObject.SetActive(false);
            }

            // Reached only after the slide completes, or at once when a locator or the panel is
            // missing.
            _visible = false;
            _hideCoroutine = null;
        }

        // method that executes when the Cozy Bar is selected.
        private void OnPointerDown()
        {
            // Presses are dropped unless the bar is interactable.
            if(_interactable)
            {
                CozyBarPressed?.Invoke();
            }
        }
        #endregion // Private Methods
    }
}
