/*
 * Animates a value between two ends: Start or Delay store the ends, curve and duration, and each
 * Update from the owner either counts down the delay or advances elapsed time by Time.deltaTime,
 * eases the fraction through Easing and passes it to the subclass's Lerp; Complete fires on the
 * Update after the end value is reached.
 */
using System;
using UnityEngine;

namespace Source.Core.Tweens {

    /// <summary>
    /// Tweens a value from one end to the other over a duration. The owner calls Update() once a frame;
    /// the tween advances by Time.deltaTime.
    /// </summary>
    public abstract class Tweener<T> : ITween<T> {
        /// <summary>
        /// Raised only by Update at the end, not by Stop; Dispose removes every handler.
        /// </summary>
        public event Action Complete;

        private T _from;
        private T _to;
        private EasingTypes _type;
        private float _duration;
        private float _delay;
        private float _elapsed;
        private TweenState _pausedState;

        public TweenState State { get; private set; } = TweenState.Stop;

        public T Value { get; private set; }

        /// <summary>
        /// t is already eased and leaves [0, 1] for back and elastic curves.
        /// </summary>
        protected abstract T Lerp(T from, T to, float t);

        /// <summary>
        /// Replays the stored tween from its start, without the delay.
        /// </summary>
        public void Start() {
            Start(_from, _to, _type, _duration);
        }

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
            Value = from;
            State = delay > 0f ? TweenState.Delay : TweenState.Running;
        }

        public void Stop() {
            State = TweenState.Stop;
        }

        public void Update() {
            if (State == TweenState.Delay) {
                _delay -= Time.deltaTime;
                if (_delay <= 0f) {
                    State = TweenState.Running;
                }
                // The frame that ends the delay does not advance the tween.
                return;
            }
            if (State != TweenState.Running) {
                return;
            }
            // With duration 1 and 0.4 s frames, updates give t = 0.4, 0.8, 1, and the fourth
            // stops; the _elapsed > 0 test keeps a zero duration from stopping before its one
            // frame.
            if (_elapsed > 0f && _elapsed >= _duration) {
                // The last Update gave the end value while running, as its owner reads it: now it stops
                State = TweenState.Stop;
                Complete?.Invoke();
                return;
            }
            _elapsed += Time.deltaTime;
            float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            Value = Lerp(_from, _to, Easing.Evaluate(_type, t));
        }

        public void Pause() {
            // Skipping an existing pause keeps Pause from being saved as the state to resume.
            if (State != TweenState.Pause) {
                _pausedState = State;
                State = TweenState.Pause;
            }
        }

        public void Restart() {
            if (State == TweenState.Pause) {
                State = _pausedState;
            }
        }

        public void Dispose() {
            Complete = null;
            State = TweenState.Stop;
        }
    }

    public sealed class FloatTweener : Tweener<float> {
        protected override float Lerp(float from, float to, float t) {
            return Mathf.LerpUnclamped(from, to, t);
        }
    }

    public sealed class IntTweener : Tweener<int> {
        protected override int Lerp(int from, int to, float t) {
            // Rounds half to even: 0 to 5 at t = 0.5 gives 2.
            return Mathf.RoundToInt(Mathf.LerpUnclamped(from, to, t));
        }
    }

    public sealed class ColorTweener : Tweener<Color> {
        protected override Color Lerp(Color from, Color to, float t) {
            // Color.Lerp clamps t to [0, 1], so overshoot stops at the end colors.
            return Color.Lerp(from, to, t);
        }
    }

    public sealed class Vector2Tweener : Tweener<Vector2> {
        protected override Vector2 Lerp(Vector2 from, Vector2 to, float t) {
            return Vector2.LerpUnclamped(from, to, t);
        }
    }

    public sealed class Vector3Tweener : Tweener<Vector3> {
        protected override Vector3 Lerp(Vector3 from, Vector3 to, float t) {
            return Vector3.LerpUnclamped(from, to, t);
        }
    }
}
