namespace Source.Core.Tweens {
    
    /// <summary>
    /// Quartic easing (Penner): t is the elapsed time, b the start value, c the change and d the duration.
    /// </summary>
    public static class Quart {
        
        public static float EaseOut(float t, float b, float c, float d) {
            // A zero or negative duration, or a time at or past the end, returns the end value and
            // never divides by d.
            if (d <= 0f || t >= d) {
                return b + c;
            }
            t = t / d - 1f;
            return -c * (t * t * t * t - 1f) + b;
        }
    }
}
