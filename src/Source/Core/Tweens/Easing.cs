using UnityEngine;

namespace Source.Core.Tweens {

    /// <summary>
    /// The easing curves of EasingTypes: each maps progress t in [0, 1] to the eased progress (0 at 0, 1 at 1).
    /// </summary>
    public static class Easing {
        private const float Back = 1.70158f;
        private const float BackInOut = Back * 1.525f;

        public static float Ease(EasingTypes type, float t) {
            switch (type) {
                case EasingTypes.BackIn: return t * t * ((Back + 1f) * t - Back);
                case EasingTypes.BackOut: t -= 1f; return t * t * ((Back + 1f) * t + Back) + 1f;
                case EasingTypes.BackInOut:
                    t *= 2f;
                    if (t < 1f) return 0.5f * (t * t * ((BackInOut + 1f) * t - BackInOut));
                    t -= 2f;
                    return 0.5f * (t * t * ((BackInOut + 1f) * t + BackInOut) + 2f);
                case EasingTypes.BounceIn: return 1f - BounceOut(1f - t);
                case EasingTypes.BounceOut: return BounceOut(t);
                case EasingTypes.BounceInOut: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) * 0.5f : BounceOut(2f * t - 1f) * 0.5f + 0.5f;
                case EasingTypes.CircIn: return 1f - Mathf.Sqrt(1f - t * t);
                case EasingTypes.CircOut: t -= 1f; return Mathf.Sqrt(1f - t * t);
                case EasingTypes.CircInOut:
                    t *= 2f;
                    if (t < 1f) return -0.5f * (Mathf.Sqrt(1f - t * t) - 1f);
                    t -= 2f;
                    return 0.5f * (Mathf.Sqrt(1f - t * t) + 1f);
                case EasingTypes.CubicIn: return t * t * t;
                case EasingTypes.CubicOut: t -= 1f; return t * t * t + 1f;
                case EasingTypes.CubicInOut:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t + 2f);
                case EasingTypes.ElasticIn:
                    if (t <= 0f || t >= 1f) return t;
                    return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.1f) * 5f * Mathf.PI);
                case EasingTypes.ElasticOut:
                    if (t <= 0f || t >= 1f) return t;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.1f) * 5f * Mathf.PI) + 1f;
                case EasingTypes.ElasticInOut:
                    if (t <= 0f || t >= 1f) return t;
                    t *= 2f;
                    if (t < 1f) return -0.5f * Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.1f) * 5f * Mathf.PI);
                    return 0.5f * Mathf.Pow(2f, -10f * (t - 1f)) * Mathf.Sin((t - 1.1f) * 5f * Mathf.PI) + 1f;
                case EasingTypes.ExpoIn: return t <= 0f ? 0f : Mathf.Pow(1024f, t - 1f);
                case EasingTypes.ExpoOut: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case EasingTypes.ExpoInOut:
                    if (t <= 0f || t >= 1f) return t;
                    t *= 2f;
                    if (t < 1f) return 0.5f * Mathf.Pow(1024f, t - 1f);
                    return 0.5f * (-Mathf.Pow(2f, -10f * (t - 1f)) + 2f);
                case EasingTypes.QuadIn: return t * t;
                case EasingTypes.QuadOut: return t * (2f - t);
                case EasingTypes.QuadInOut:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t;
                    t -= 1f;
                    return -0.5f * (t * (t - 2f) - 1f);
                case EasingTypes.QuartIn: return t * t * t * t;
                case EasingTypes.QuartOut: t -= 1f; return 1f - t * t * t * t;
                case EasingTypes.QuartInOut:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t;
                    t -= 2f;
                    return -0.5f * (t * t * t * t - 2f);
                case EasingTypes.QuintIn: return t * t * t * t * t;
                case EasingTypes.QuintOut: t -= 1f; return t * t * t * t * t + 1f;
                case EasingTypes.QuintInOut:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t * t * t + 2f);
                case EasingTypes.SineIn: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case EasingTypes.SineOut: return Mathf.Sin(t * Mathf.PI * 0.5f);
                case EasingTypes.SineInOut: return 0.5f * (1f - Mathf.Cos(Mathf.PI * t));
                default: return t; // the Linear ones
            }
        }

        private static float BounceOut(float t) {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
