using UnityEngine;

namespace Source.Core.Tweens {

    public sealed class ColorTweener : Tween<Color> {
        protected override Color Interpolate(Color from, Color to, float t) {
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                             from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }
}
