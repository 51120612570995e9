using System;
using UnityEngine;

namespace Source.Core.Tweens {
    
    public enum TweenState {
        Running,
        Stop,
        Pause,
        Delay
    }

    public interface ITween : IDisposable {
        event Action Complete;

        TweenState State { get; }

        void Start();
        
        /**
         * Stop the tween from finishing.
         */
        void Stop();
        
        /// <summary>
        /// Takes no time argument, so each implementation finds its own elapsed time.
        /// </summary>
        void Update();
        
        /**
         * Be sure to handle any logic required for pausing your Tween.
         */
        void Pause();

        /**
         * Restart your Tween from the last position where Pause() was called. 
         */
        void Restart();
    }

    public interface ITween<T> : ITween, IDisposable {
        T Value { get; }

        void Start(T from, T to, EasingTypes type, float duration);
        
        /// <summary>
        /// Same arguments as Start, with a leading delay before the tween runs.
        /// </summary>
        void Delay(float delay, T from, T to, EasingTypes types, float duration);
    }
}
