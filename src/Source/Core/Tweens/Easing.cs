/*
 * Turns a time fraction into eased progress: Evaluate switches on the curve type, power curves
 * share the In, Out and InOut helpers, and the exponential, circular, back and elastic curves give
 * only an In formula, with Out built as 1 - In(1 - t) and InOut through Mirror.
 */
using UnityEngine;

namespace Source.Core.Tweens {

    /// <summary>
    /// The easing curves of EasingTypes, as progress in [0, 1] for a time in [0, 1].
    /// </summary>
    public static class Easing {

        /// <summary>
        /// Any type without a case falls to the default and stays linear.
        /// </summary>
        public static float Evaluate(EasingTypes type, float t) {
            switch (type) {
                case EasingTypes.QuadIn: return In(t, 2f);
                case EasingTypes.QuadOut: return Out(t, 2f);
                case EasingTypes.QuadInOut: return InOut(t, 2f);
                case EasingTypes.CubicIn: return In(t, 3f);
                case EasingTypes.CubicOut: return Out(t, 3f);
                case EasingTypes.CubicInOut: return InOut(t, 3f);
                case EasingTypes.QuartIn: return In(t, 4f);
                // With start 0, change 1 and duration 1 this is 1 - (1 - t)^4, and exactly 1 from
                // t = 1 on.
                case EasingTypes.QuartOut: return Quart.EaseOut(t, 0f, 1f, 1f);
                case EasingTypes.QuartInOut: return InOut(t, 4f);
                case EasingTypes.QuintIn: return In(t, 5f);
                case EasingTypes.QuintOut: return Out(t, 5f);
                case EasingTypes.QuintInOut: return InOut(t, 5f);
                case EasingTypes.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case EasingTypes.SineOut: return Mathf.Sin(t * Mathf.PI / 2f);
                case EasingTypes.SineInOut: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
                // The t <= 0 test makes the start exactly 0; t = 0.5 gives 2^-5 = 0.03125.
                case EasingTypes.ExpoIn: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case EasingTypes.ExpoOut: return 1f - Evaluate(EasingTypes.ExpoIn, 1f - t);
                case EasingTypes.ExpoInOut: return Mirror(EasingTypes.ExpoIn, t);
                case EasingTypes.CircIn: return 1f - Mathf.Sqrt(1f - t * t);
                case EasingTypes.CircOut: return 1f - Evaluate(EasingTypes.CircIn, 1f - t);
                case EasingTypes.CircInOut: return Mirror(EasingTypes.CircIn, t);
                // Dips below zero before rising: t = 0.5 gives 0.25 * (1.35079 - 1.70158) ≈
                // -0.088.
                case EasingTypes.BackIn: return t * t * (2.70158f * t - 1.70158f);
                case EasingTypes.BackOut: return 1f - Evaluate(EasingTypes.BackIn, 1f - t);
                case EasingTypes.BackInOut: return Mirror(EasingTypes.BackIn, t);
                // Returning t at both ends pins them at exactly 0 and 1.
                case EasingTypes.ElasticIn: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
                case EasingTypes.ElasticOut: return 1f - Evaluate(EasingTypes.ElasticIn, 1f - t);
                case EasingTypes.ElasticInOut: return Mirror(EasingTypes.ElasticIn, t);
                case EasingTypes.BounceOut: return BounceOut(t);
                case EasingTypes.BounceIn: return 1f - BounceOut(1f - t);
                case EasingTypes.BounceInOut: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        private static float In(float t, float power) {
            return Mathf.Pow(t, power);
        }

        private static float Out(float t, float power) {
            return 1f - Mathf.Pow(1f - t, power);
        }

        private static float InOut(float t, float power) {
            // Half-height copies of the In curve at double speed; power 2 gives 0.125 at t = 0.25
            // and 0.875 at t = 0.75.
            return t < 0.5f ? In(2f * t, power) / 2f : 1f - In(2f - 2f * t, power) / 2f;
        }

        /// <summary>
        /// The InOut shape for any ease-in type, reusing its curve on each half.
        /// </summary>
        private static float Mirror(EasingTypes easeIn, float t) {
            return t < 0.5f ? Evaluate(easeIn, 2f * t) / 2f : 1f - Evaluate(easeIn, 2f - 2f * t) / 2f;
        }

        /// <summary>
        /// Four parabolic arcs, each touching 1 at its ends; t = 0.5 lies in the second: (0.5 -
        /// 1.5/2.75)² * 7.5625 = 0.015625, plus 0.75 is 0.765625.
        /// </summary>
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
