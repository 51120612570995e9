/*
 * Runs a countdown dialog that asks whether to keep a resolution change. ShowConfirmation stores
 * the callback, resets the timer and shows the dialog. Each Tick advances the timer and redraws
 * the seconds left and the fill image. The yes button reports true, while the no button and
 * running out of time report false. Each of these paths stops the timer and hides the dialog, so
 * the callback is reported once per showing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SBM;
using SBM.Tickers;
using SBM.Utility;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class ResolutionMessage : SBMBehaviour, ITickable
    {
        [SerializeField] private TextMeshProUGUI _timerText = default;

        [SerializeField] private Image _timerImage = default;

        [SerializeField] private Button _yesButton = default;

        [SerializeField] private Button _noButton = default;

        [SerializeField] private float _maxTime = 15;

        private UIElementHandler<bool> _acceptResolutionCallback;

        private bool _startTimer;

        private float _currentTime;

        private GameObject _gameObject;

        protected override void Awake()
        {
            base.Awake();

            _gameObject = gameObject;
            // Starts hidden; it only appears through ShowConfirmation.
            _gameObject.SetActive(false);
            _yesButton.onClick.AddListener(OnYesButtonClicked);
            _noButton.onClick.AddListener(OnNoButtonClicked);
        }

        public void Tick()
        {
            if (_startTimer)
            {
                _currentTime += Time.deltaTime;
                // Example with _maxTime 15 at _currentTime 2.4: (int)12.6 shows "12", and the fill
                // is 1 - 2.4/15 = 0.84.
                _timerText.text = LUTUtility.GetIntStringFromLUT((int) (_maxTime - _currentTime));
                _timerImage.fillAmount = 1f - _currentTime / _maxTime;
                if (_currentTime >= _maxTime)
                {
                    // Clearing the flag first stops later ticks from reporting a second timeout.
                    _startTimer = false;
                    _acceptResolutionCallback?.Invoke(false);
                    _gameObject.SetActive(false);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _yesButton.onClick.RemoveListener(OnYesButtonClicked);
            _noButton.onClick.RemoveListener(OnNoButtonClicked);
        }

        public void ShowConfirmation(UIElementHandler<bool> acceptCallback)
        {
            _acceptResolutionCallback = acceptCallback;
            _startTimer = true;
            _currentTime = 0f;
            _gameObject.SetActive(true);
        }

        private void OnYesButtonClicked()
        {
            _startTimer = false;
            _acceptResolutionCallback?.Invoke(true);
            _gameObject.SetActive(false);
        }

        private void OnNoButtonClicked()
        {
            _startTimer = false;
            _acceptResolutionCallback?.Invoke(false);
            _gameObject.SetActive(false);
        }
    }
}
