using UnityEngine;
using SBM.DependencyInjection.Factories;
using TMPro;

namespace Source.Game.UI.Chat
{
    public sealed class ChatEntry : MonoPoolable
    {
        private const float StopTimer = 20.0f;

        private float _timer;

        private float _duration;

        private GameObject _gameObject;

        [SerializeField]
        private TextMeshProUGUI _chatText;

        private bool _runTimer;

        public bool Visible
        {
            get
            {
                // Also false when a parent object is inactive.
                return _gameObject != null && _gameObject.activeInHierarchy;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            
            // Cached once; before Awake, Display does nothing and Visible reports false.
            _gameObject = gameObject;

            if (_chatText == null)
            {
                LogError("Chat text reference not set! GameObject: {0}", name);
            }
        }

        private void Update()
        {
            // Ticked every frame if there is a chat entry to remove.
            if (_runTimer == true)
            {
                // Counts up; the entry hides only once elapsed time exceeds the duration.
                if (_timer <= _duration)
                {
                    _timer += Time.deltaTime;
                }
                else
                {
                    Display(false);
                    _runTimer = false;
                }
            }
        }

        public void SetText(string text, Color color)
        {
            SetText(text, color, 0.0f);
        }

        public void SetText(string text, Color color, float duration)
        {
            _duration = duration;
            
            if (_chatText != null)
            {
                _chatText.text = text;
                _chatText.color = color;
            }

            // A zero or negative duration hides the entry at once; the two-argument overload
            // always passes zero.
            Display(_duration > 0.0f);
            // The timer is left stopped, so the entry never hides itself until ResumeTimer is
            // called.
            ResetTimer();
        }

        public void Display(bool show)
        {
            if (_gameObject != null)
            {
                _gameObject.SetActive(show);
            }
        }

        public void PauseTimer()
        {
            _runTimer = false;
        }

        public void ResumeTimer()
        {
            _runTimer = true;
        }

        public void ResetTimer()
        {
            // When we reset the timer we are starting a stopwatch, never
            // running a count down.
            _timer = 0.0f;

            _runTimer = false;
        }

        /// <summary>
        /// Does not start the timer; the entry hides on the next Update only if the timer is
        /// running.
        /// </summary>
        public void CancelTimer()
        {
            // We know the timer is not set to last longer than this amount of time
            // so just make it appear like we reached the end of the timer.
            _timer = StopTimer;
        }
    }
}
