/*
 * Base behaviour that animates a RectTransform's scale, a CanvasGroup's alpha and the anchored
 * position through three injected tweens. Each Tick advances all three and applies a tween's value
 * only while that tween is running. Enter restores full alpha and the home position and then
 * starts a scale. Exit runs a scale, a fade to zero and a move together. When the fade completes,
 * Visible follows the final alpha.
 */
using UnityEngine;
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Tweens;

namespace Source.Game.UI.Gameplay
{
    public abstract class AnimateUIElement : SBMBehaviour, IInitialize, ITickable
    {
        protected ITween<Vector3> _scale;
        protected ITween<float> _fade;
        protected ITween<Vector3> _position;

        protected RectTransform _rectTransform;

        protected Vector3 _startingPosition;

        protected bool _show;

        [SerializeField]
        protected CanvasGroup _canvasGroup;

        [Inject]
        public ITween<Vector3> ScaleTween
        {
            private get { return _scale; }
            set { _scale = value; }
        }

        [Inject]
        public ITween<float> Fade
        {
            private get { return _fade; }
            set { _fade = value; }
        }

        [Inject]
        public ITween<Vector3> PositionTween
        {
            private get { return _position; }
            set { _position = value; }
        }

        public bool Visible
        {
            get
            {
                return _show;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The anchored position captured here is the home position that Enter returns to and
            // that Exit offsets from.
            _rectTransform = _transform as RectTransform;

            _startingPosition = _rectTransform.anchoredPosition;

            // Visible stays false until Enter runs.
            Activate(false);
        }

        public virtual void Initialize()
        {
            if (_scale == null)
            {
                LogError("Scale tween not found! GameObject: {0}", name);
            }

            // Missing tweens are only logged. Tick, IsAnimating, Scale, Alpha and Position use
            // them without null checks.
            if (_fade != null)
            {
                _fade.Complete += OnFadeComplete;
            }
            else
            {
                LogError("Fade out not found! GameObject: {0}", name);
            }

            if (_position == null)
            {
                LogError("Position tween not found! GameObject: {0}", name);
            }
        }

        public virtual void Tick()
        {
            _scale.Update();
            _fade.Update();
            _position.Update();

            // A value is written only while its tween is running, so a stopped tween leaves its
            // last applied value in place.
            if (_scale.State == TweenState.Running)
            {
                _rectTransform.localScale = _scale.Value;
            }

            if (_fade.State == TweenState.Running)
            {
                _canvasGroup.alpha = _fade.Value;
            }

            if (_position.State == TweenState.Running)
            {
                _rectTransform.anchoredPosition = _position.Value;
            }

        }

        /// <summary>
        /// Tweens are stopped before the references are dropped.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            StopTweens();
            _scale = null;
            _fade = null;
            _position = null;
        }

        protected virtual void Activate(bool show = true)
        {
            _show = show;
        }

        public void Scale(Vector3 from, Vector3 to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
        {
            _scale.Start(from, to, type, time);
        }

        public void Alpha(float from, float to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
        {
            _fade.Start(from, to, type, time);
        }

        public void Position(Vector3 from, Vector3 to, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
        {
            _position.Start(from, to, type, time);
        }


        public void Enter(Vector3 startScale, Vector3 endScale, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
        {
            // Running tweens are stopped first so that an unfinished Exit fade or move cannot
            // overwrite the alpha and position reset below.
            StopTweens();
            _canvasGroup.alpha = 1;
            Activate();
            _rectTransform.anchoredPosition = _startingPosition;
            Scale(startScale, endScale, time, type);
        }
        public void Exit(Vector3 position, Vector3 scale, float time = 1.0f, EasingTypes type = EasingTypes.CubicOut)
        {
            // The scale always starts from one and the alpha from 1. The position offset is
            // relative to the home position, so an offset of (0,50,0) from (10,20) ends at
            // (10,70).
            Scale(Vector3.one, scale, time, type);
            Alpha(1f, 0f, time, type);
            Position(_startingPosition, _startingPosition + position, time, type);
        }
        private void OnFadeComplete()
        {

            // Visible turns false only when the fade ends exactly at 0, as after Exit; a fade that
            // ends at any other value sets it true.
            Activate(_fade.Value == 0 ? false : true);
        }


        public bool IsAnimating()
        {
            bool isAnimating = false;
            if (_position.State == TweenState.Running || _scale.State == TweenState.Running || _fade.State == TweenState.Running)
            {
                isAnimating = true;
            }

            return isAnimating;
        }

        /// <summary>
        /// The null checks let this run from OnDestroy even when injection failed, and only running
        /// tweens are stopped.
        /// </summary>
        public void StopTweens()
        {
            if (_scale != null)
            {
                if (_scale.State == TweenState.Running)
                {
                    _scale.Stop();
                }
            }

            if (_fade != null)
            {
                if (_fade.State == TweenState.Running)
                {
                    _fade.Stop();
                }
            }

            if (_position != null)
            {
                if (_position.State == TweenState.Running)
                {
                    _position.Stop();
                }
            }
        }
    }
}
