/*
 * Drives the boot screen: a title, description and progress bar during loading, a switch between
 * the login panel and the progress panel, and two login buttons. Button clicks are turned into the
 * GuestLoginPressed and MidatorLoginPressed events for other code to handle. Awake clears the
 * display and subscribes the click handlers, and OnDestroy removes the same handlers. Optional
 * serialized references are null-checked; the canvas is toggled without a check.
 */
using Source.Core.Caches;
using Source.Game.UI;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Core.Boot
{
    public sealed class BootView : SBMBehaviour
    {
        [SerializeField] 
        private TextMeshProUGUI _title;

        [SerializeField] 
        private TextMeshProUGUI _description;

        [SerializeField] 
        private Slider _progressBar;

        [SerializeField] 
        private GameObject _loginPanel;

        [SerializeField] 
        private GameObject _sliderPanel;

        [SerializeField] 
        private PressedButton _guestLoginButton;

        [SerializeField] 
        private PressedButton _midatorLoginButton;
        
        [SerializeField]
        private SpinnerTarget _guestLoginSpinnerTarget;
        
        [SerializeField]
        private GameObject _canvas;

        public delegate void BootButtonPressed();
        public event BootButtonPressed GuestLoginPressed;
        public event BootButtonPressed MidatorLoginPressed;
        
        public SpinnerTarget GuestLoginSpinnerTarget => _guestLoginSpinnerTarget;

        protected override void Awake()
        {
            base.Awake();
            
            // Starts from a blank title and description and an empty bar, overwriting whatever
            // text the scene had before the first real update.
            UpdateProgress(string.Empty, string.Empty, 0.0f);

            _guestLoginButton?.onClick.AddListener(OnGuestLoginPressed);
            
            _midatorLoginButton?.onClick.AddListener(OnMidatorLoginPressed);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removes exactly the handlers added in Awake, so the buttons keep no reference to
            // this destroyed view.
            _guestLoginButton?.onClick.RemoveListener(OnGuestLoginPressed);
            
            _midatorLoginButton?.onClick.RemoveListener(OnMidatorLoginPressed);
        }

        public void UpdateDescription(string description)
        {
            if (_description != null)
            {
                _description.text = description;
            }
        }

        /// <summary>
        /// Sets the title here, then reuses the single-value methods for the description and the
        /// bar, so their null checks and clamping apply too.
        /// </summary>
        public void UpdateProgress(string title, string description, float progress)
        {
            if (_title != null)
            {
                _title.text = title;
            }

            UpdateDescription(description);
            
            UpdateProgress(progress);
        }

        public void UpdateProgress(float progress)
        {
            if (_progressBar != null)
            {
                // Clamp01 keeps the bar within 0..1: 1.4 shows as 1 and -0.2 as 0.
                _progressBar.value = Mathf.Clamp01(progress);
            }
        }

        /// <summary>
        /// The two panels are mutually exclusive: true shows the login panel and hides the progress
        /// panel, false does the reverse.
        /// </summary>
        public void ToggleLoginPanel(bool enabled)
        {
            _loginPanel?.gameObject.SetActive(enabled);

            _sliderPanel?.gameObject.SetActive(!enabled);
        }

        public void ShowBootUI()
        {
            _canvas.SetActive(true);
        }

        public void HideBootUI()
        {
            _canvas.SetActive(false);
        }

        private void OnGuestLoginPressed()
        {
            // Raised only when something has subscribed; a click with no listeners does nothing.
            if (GuestLoginPressed != null)
                GuestLoginPressed();
        }

        private void OnMidatorLoginPressed()
        {
            if (MidatorLoginPressed != null)
                MidatorLoginPressed();
        }
    }
}
