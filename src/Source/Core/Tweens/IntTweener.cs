using UnityEngine;

namespace Source.Core.Tweens {

    public sealed class IntTweener : Tween<int> {
        protected override int Interpolate(int from, int to, float t) {
            return Mathf.RoundToInt(from + (to - from) * t);
        }
    }
}
