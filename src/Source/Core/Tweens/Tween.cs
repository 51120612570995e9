using System;
using UnityEngine;

namespace Source.Core.Tweens {

    /// <summary>
    /// A value that moves from one end to the other over a duration, along an easing curve.
    /// Update advances it by the frame's delta time; when the duration is over it holds the end value,
    /// stops and fires Complete.
    /// </summary>
    public abstract class Tween<T> : ITween<T> {
        public event Action Complete;

        private T _from;
        private T _to;
        private T _value;
        private EasingTypes _type;
        private float _duration;
        private float _delay;
        private float _elapsed;
        private TweenState _state = TweenState.Stop;
        private TweenState _pausedState = TweenState.Stop;

        public TweenState State { get { return _state; } }

        public T Value { get { return _value; } }

        /**
         * The value at the eased progress t between from and to.
         */
        protected abstract T Interpolate(T from, T to, float t);

        public void Start(T from, T to, EasingTypes type, float duration) {
            Delay(0f, from, to, type, duration);
        }

        public void Delay(float delay, T from, T to, EasingTypes types, float duration) {
            _from = from;
            _to = to;
            _type = types;
            _duration = duration;
            _delay = delay;
            _elapsed = 0f;
            _value = from;
            _state = delay > 0f ? TweenState.Delay : TweenState.Running;
        }

        /**
         * Start again from the beginning, with the last ends, easing, duration and delay.
         */
        public void Start() {
            Delay(_delay, _from, _to, _type, _duration);
        }

        public void Stop() {
            _state = TweenState.Stop;
        }

        public void Update() {
            if (_state != TweenState.Running && _state != TweenState.Delay)
                return;

            _elapsed += Time.deltaTime;

            if (_state == TweenState.Delay) {
                if (_elapsed < _delay)
                    return;
                _elapsed -= _delay;
                _state = TweenState.Running;
            }

            if (_elapsed >= _duration) {
                _value = _to;
                _state = TweenState.Stop;
                Complete?.Invoke();
            }
            else {
                _value = Interpolate(_from, _to, Easing.Ease(_type, _elapsed / _duration));
            }
        }

        public void Pause() {
            if (_state == TweenState.Running || _state == TweenState.Delay) {
                _pausedState = _state;
                _state = TweenState.Pause;
            }
        }

        public void Restart() {
            if (_state == TweenState.Pause)
                _state = _pausedState;
        }

        public void Dispose() {
            Complete = null;
            _state = TweenState.Stop;
        }
    }
}
