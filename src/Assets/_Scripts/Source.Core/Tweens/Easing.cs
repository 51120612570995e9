using UnityEngine;

namespace Source.Core.Tweens {
    
    /// <summary>
    /// The easing curves of <see cref="EasingTypes"/> (Penner's equations), over a progress t in [0, 1]:
    /// 0 at the start, 1 at the end; Back and Elastic overshoot in between.
    /// </summary>
    public static class Easing {
        
        private const float BackOvershoot = 1.70158f;
        
        public static float Evaluate(EasingTypes type, float t) {
            t = Mathf.Clamp01(t);
            
            switch (type) {
                case EasingTypes.BackIn: return BackIn(t);
                case EasingTypes.BackOut: return 1f - BackIn(1f - t);
                case EasingTypes.BackInOut: return InOut(BackIn, t);
                case EasingTypes.BounceIn: return 1f - BounceOut(1f - t);
                case EasingTypes.BounceOut: return BounceOut(t);
                case EasingTypes.BounceInOut: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) * 0.5f : BounceOut(2f * t - 1f) * 0.5f + 0.5f;
                case EasingTypes.CircIn: return CircIn(t);
                case EasingTypes.CircOut: return 1f - CircIn(1f - t);
                case EasingTypes.CircInOut: return InOut(CircIn, t);
                case EasingTypes.CubicIn: return t * t * t;
                case EasingTypes.CubicOut: return 1f - Pow(1f - t, 3);
                case EasingTypes.CubicInOut: return InOut(x => x * x * x, t);
                case EasingTypes.ElasticIn: return ElasticIn(t);
                case EasingTypes.ElasticOut: return 1f - ElasticIn(1f - t);
                case EasingTypes.ElasticInOut: return InOut(ElasticIn, t);
                case EasingTypes.ExpoIn: return ExpoIn(t);
                case EasingTypes.ExpoOut: return 1f - ExpoIn(1f - t);
                case EasingTypes.ExpoInOut: return InOut(ExpoIn, t);
                case EasingTypes.QuadIn: return t * t;
                case EasingTypes.QuadOut: return 1f - Pow(1f - t, 2);
                case EasingTypes.QuadInOut: return InOut(x => x * x, t);
                case EasingTypes.QuartIn: return Pow(t, 4);
                case EasingTypes.QuartOut: return Quart.EaseOut(t, 0f, 1f, 1f);
                case EasingTypes.QuartInOut: return InOut(x => Pow(x, 4), t);
                case EasingTypes.QuintIn: return Pow(t, 5);
                case EasingTypes.QuintOut: return 1f - Pow(1f - t, 5);
                case EasingTypes.QuintInOut: return InOut(x => Pow(x, 5), t);
                case EasingTypes.SineIn: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case EasingTypes.SineOut: return Mathf.Sin(t * Mathf.PI * 0.5f);
                case EasingTypes.SineInOut: return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
                default: return t; // LinearNone, LinearIn, LinearOut, LinearInOut
            }
        }
        
        private static float InOut(System.Func<float, float> easeIn, float t) {
            return t < 0.5f ? easeIn(2f * t) * 0.5f : 1f - easeIn(2f - 2f * t) * 0.5f;
        }
        
        private static float Pow(float t, int power) {
            float result = 1f;
            for (int i = 0; i < power; ++i) {
                result *= t;
            }
            return result;
        }
        
        private static float BackIn(float t) {
            return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
        }
        
        private static float CircIn(float t) {
            return 1f - Mathf.Sqrt(1f - t * t);
        }
        
        private static float ExpoIn(float t) {
            return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
        }
        
        private static float ElasticIn(float t) {
            if (t <= 0f || t >= 1f) {
                return t;
            }
            const float period = 0.3f;
            return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1f - period / 4f) * (2f * Mathf.PI) / period);
        }
        
        private static float BounceOut(float t) {
            if (t < 1f / 2.75f) {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f) {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f) {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
