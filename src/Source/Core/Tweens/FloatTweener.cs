namespace Source.Core.Tweens {

    public sealed class FloatTweener : Tween<float> {
        protected override float Interpolate(float from, float to, float t) {
            return from + (to - from) * t;
        }
    }
}
