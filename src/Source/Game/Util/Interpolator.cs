/*
 * Buffers the two most recent snapshots, stamped with unscaled time, and blends between them. The
 * blend targets a moment one fixed timestep in the past. Init must seed both slots before
 * Interpolate is called. Each AppendFrame then shifts the newer slot into the older one.
 */
using SBM;
using UnityEngine;

namespace Source.Game.Util
{
    public struct Interpolator<T> where T : IInterpolator<T>
    {
        public Interpolator(float timestep)
        {
            _fixedTimestep  = timestep;
            _fr0 = default;
            _fr1 = default;
        }

        struct FrameData
        {
            public T Data;
            public float Timestamp;
        }

        private float _fixedTimestep;
        
        FrameData _fr0;
        FrameData _fr1;

        public void Init(T data)
        {
            this._fr0 = new FrameData() {Data = data, Timestamp = Time.unscaledTime };
            this._fr1 = new FrameData() { Data = data, Timestamp = Time.unscaledTime };
        }

        public void AppendFrame(T data)
        {
            var frame = new FrameData { Data = data, Timestamp = Time.unscaledTime };

            // The previous newest frame becomes the start of the blend range.
            this._fr0 = this._fr1;
            this._fr1 = frame;
        }

        public T Interpolate()
        {
            // For example, with a timestep of 0.02, frames at 1.00 and 1.02, and the current time
            // 1.03, the target is 1.01 and t is 0.5.
            var targetTime = Time.unscaledTime - this._fixedTimestep;

            var t = targetTime - this._fr0.Timestamp;
            t /= this._fr1.Timestamp - this._fr0.Timestamp;

            // If both timestamps are equal and the numerator is zero, 0/0 gives NaN. This happens
            // after Init, or after two appends in the same frame. The newest data is returned in
            // that case.
            if (float.IsNaN(t))
                return this._fr1.Data;

            // Clamping prevents extrapolation. It also maps the ±infinity from a zero span with a
            // nonzero numerator onto 0 or 1.
            t = Mathf.Clamp01(t);

            return this._fr0.Data.Lerp(ref this._fr0.Data, ref this._fr1.Data, ref t);
        }
    }
}
