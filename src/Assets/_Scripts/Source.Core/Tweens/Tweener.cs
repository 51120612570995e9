using System;
using UnityEngine;

namespace Source.Core.Tweens {
    
    /// <summary>
    /// Moves a value from one end to the other over a duration along an easing curve. The owner calls
    /// Update once a frame (it advances by Time.deltaTime) and reads Value; State is Running until the end,
    /// which raises Complete and leaves it at Stop.
    /// </summary>
    public abstract class Tweener<T> : ITween<T> {
        
        private T _from;
        private T _to;
        private EasingTypes _easingType;
        private float _duration;
        private float _elapsed;
        private float _delay;
        private TweenState _state = TweenState.Stop;
        private TweenState _pausedState = TweenState.Stop;
        
        public event Action Complete;
        
        public TweenState State => _state;
        
        public T Value { get; private set; }
        
        /**
         * Plays the last tween again from its start.
         */
        public void Start() {
            _elapsed = 0f;
            _delay = 0f;
            Value = _from;
            _state = TweenState.Running;
        }
        
        public void Start(T from, T to, EasingTypes easingType, float duration) {
            Set(from, to, easingType, duration);
            Start();
        }
        
        public void Delay(float delay, T from, T to, EasingTypes types, float duration) {
            Set(from, to, types, duration);
            _elapsed = 0f;
            _delay = delay;
            Value = from;
            _state = TweenState.Delay;
        }
        
        public void Stop() {
            _state = TweenState.Stop;
        }
        
        public void Update() {
            float deltaTime = Time.deltaTime;
            
            if (_state == TweenState.Delay) {
                _delay -= deltaTime;
                if (_delay > 0f) {
                    return;
                }
                deltaTime = -_delay;
                _delay = 0f;
                _state = TweenState.Running;
            }
            
            if (_state != TweenState.Running) {
                return;
            }
            
            _elapsed += deltaTime;
            if (_elapsed >= _duration) {
                Value = _to;
                _state = TweenState.Stop;
                Complete?.Invoke();
                return;
            }
            
            Value = Interpolate(_from, _to, Easing.Evaluate(_easingType, _elapsed / _duration));
        }
        
        public void Pause() {
            if (_state == TweenState.Running || _state == TweenState.Delay) {
                _pausedState = _state;
                _state = TweenState.Pause;
            }
        }
        
        public void Restart() {
            if (_state == TweenState.Pause) {
                _state = _pausedState;
            }
        }
        
        public void Dispose() {
            _state = TweenState.Stop;
            Complete = null;
        }
        
        /**
         * The value at progress t (0 at from, 1 at to; may leave [0, 1] for overshooting curves).
         */
        protected abstract T Interpolate(T from, T to, float t);
        
        private void Set(T from, T to, EasingTypes easingType, float duration) {
            _from = from;
            _to = to;
            _easingType = easingType;
            _duration = duration;
        }
    }
    
    public sealed class FloatTweener : Tweener<float> {
        protected override float Interpolate(float from, float to, float t) {
            return from + (to - from) * t;
        }
    }
    
    public sealed class IntTweener : Tweener<int> {
        protected override int Interpolate(int from, int to, float t) {
            return Mathf.RoundToInt(from + (to - from) * t);
        }
    }
    
    public sealed class Vector2Tweener : Tweener<Vector2> {
        protected override Vector2 Interpolate(Vector2 from, Vector2 to, float t) {
            return Vector2.LerpUnclamped(from, to, t);
        }
    }
    
    public sealed class Vector3Tweener : Tweener<Vector3> {
        protected override Vector3 Interpolate(Vector3 from, Vector3 to, float t) {
            return Vector3.LerpUnclamped(from, to, t);
        }
    }
    
    public sealed class ColorTweener : Tweener<Color> {
        protected override Color Interpolate(Color from, Color to, float t) {
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }
}
