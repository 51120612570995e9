/*
 * Shows short countdown text that pops in large, holds, then shrinks and fades, and plays the
 * announcer clips. ShowCountdown resets both tweens and starts them after a short hold. Tick moves
 * the tweens forward each frame and hides the whole canvas group one second after the last show.
 * The view only shows text and plays sounds; the controller decides what and when.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class CountdownTimerView : SBMBehaviour, ICountdownTimerView
    {
        /// <summary>
        /// Timing: the text holds for 0.35 s, then scales and fades over 0.5 s, finishing at 0.85
        /// s, before Tick hides the canvas at the 1 s mark.
        /// </summary>
        private const float TweenDuration = 0.5f;
        private const float VisibleHold = 0.35f;
        private const float HideAfterDelay = 0.5f;
        
        /// <summary>
        /// Text starts at 3x scale and shrinks to 1.5x.
        /// </summary>
        private static readonly Vector3 StartScaleValue = Vector3.one * 3f;
        private static readonly Vector3 EndScaleValue = Vector3.one * 1.5f;

        [SerializeField] private TextMeshProUGUI _timerText;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private EasingTypes _scaleType = EasingTypes.ExpoIn;
        [SerializeField] private EasingTypes _alphaType = EasingTypes.ExpoIn;

        private ITween<Vector3> _scaleTweener;
        private ITween<float> _alphaTweener;
        private Transform _timerTransform;
        /// <summary>
        /// Seconds since the last Display(true); once it reaches 1, the display is hidden.
        /// </summary>
        private float _timer;
        private IAudioService _audioService;

        [Inject]
        public ITween<Vector3> ScaleTweener
        {
            get { return _scaleTweener; }
            set { _scaleTweener = value; }
        }

        [Inject]
        public ITween<float> AlphaTweener
        {
            get { return _alphaTweener; }
            set { _alphaTweener = value; }
        }

        [Inject]
        public IAudioService AudioService
        {
            get { return _audioService; }
            set { _audioService = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_timerText != null)
            {
                _timerTransform = _timerText.transform;    
            }
            else
            {
                LogError("timer text reference not set! GameObject: {0}", name);
            }
            
            if (_canvasGroup == null)
            {
                LogError("Canvas group reference not set! GameObject: {0}", name);
            }
        }

        public void Initialize()
        {
            if (_scaleTweener == null)
            {
                LogError("Scale tweener not injected!");
            }

            if (_alphaTweener == null)
            {
                LogError("alpha tweener not injected!");
            }
        }

        public void Tick()
        {
            if (_scaleTweener != null)
            {
                // Scale is written every frame from the tweener's current value.
                _scaleTweener.Update();
                if (_timerTransform != null)
                {
                    _timerTransform.localScale = _scaleTweener.Value;    
                }
            }
            
            
            if (_alphaTweener != null)
            {
                _alphaTweener.Update();
                // Alpha is copied to the text only while the alpha tweener reports the Delay
                // state.
                if (_timerText != null && _alphaTweener.State == TweenState.Delay)
                {
                    _timerText.alpha = _alphaTweener.Value;
                }

                // The hide timer runs even while hidden, and calling Display(false) again only
                // sets alpha to 0 once more.
                _timer += Time.deltaTime;
                if (_timer >= 1f)
                {
                    // Disable the display, after the delayed tween is complete
                    Display(false);
                }
            }
        }

        public void ShowCountdown(string text)
        {
            // Reset the values
            if (_timerText != null)
            {
                _timerText.text = text;
                // Alpha starts at zero so the old tween value cannot flash; it is raised to 1
                // below only when both tweeners exist.
                _timerText.alpha = 0f;
            }
            
            if (_scaleTweener != null && _alphaTweener != null)
            {
                // reset the tweeners
                _scaleTweener.Restart();
                // Both tweens restart together so a new word can interrupt one still animating.
                _alphaTweener.Restart();

                // Reset the values
                if (_timerTransform != null)
                {
                    _timerTransform.localScale = StartScaleValue;
                }

                if (_timerText != null)
                {
                    _timerText.alpha = 1f;
                }

                // Start the tweens
                _scaleTweener.Delay(VisibleHold, StartScaleValue, EndScaleValue, _scaleType, TweenDuration);
                _alphaTweener.Delay(VisibleHold, 1f, 0f, _alphaType, TweenDuration);
            }
           
            // Showing resets the one-second hide timer, so each new countdown text gets its own
            // full second.
            Display(true);
        }

        /// <summary>
        /// Visibility is switched through the canvas group alpha, not by deactivating the object,
        /// so Tick keeps running while hidden.
        /// </summary>
        public void Display(bool show)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = show ? 1f : 0f;
            }

            if (show)
            {
                _timer = 0f;    
            }
        }

        public void PlayThreeAudio()
        {
            _audioService.Play(AudioEventType.VO_Three);
        }

        public void PlayTwoAudio()
        {
            _audioService.Play(AudioEventType.VO_Two);
        }

        public void PlayOneAudio()
        {
            _audioService.Play(AudioEventType.VO_One);
        }

        public void PlayStartingAudio()
        {
            _audioService.Play(AudioEventType.VO_Starting);
        }

        public void PlayFightAudio()
        {
            _audioService.Play(AudioEventType.VO_Fight);
        }

        public void PlayOneMinuteRemainingAudio()
        {
            _audioService.Play(AudioEventType.VO_OneMinute);
        }

        public void PlayOvertimeAudio()
        {
            _audioService.Play(AudioEventType.VO_Overtime);
        }

        public void PlayRoundOverAudio()
        {
            _audioService.Play(AudioEventType.VO_RoundOver);
        }
    }
}
