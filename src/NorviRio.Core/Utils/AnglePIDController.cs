using System.Linq;
using NorviRio.Core;

namespace NorviRio.Core.Utils
{
    /// <summary>
    /// PID on angles in degrees using the shortest signed error. When limits are enabled, the arc
    /// from LimitMin to LimitMax is a forbidden zone.
    /// </summary>
    public class AnglePIDController
    {
        float _kp;
        float _ki;
        float _kd;

        float _limitMin;
        float _limitMax;
        bool _enableLimits;

        //private
        float _errorSum;
        float _lastError;

        public AnglePIDController(float p, float i, float d)
        {
            _kp = p;
            _ki = i;
            _kd = d;
        }

        public float P
        {
            get { return _kp; }
            set { _kp = value; }
        }

        public float I
        {
            get { return _ki; }
            set { _ki = value; }
        }

        public float D
        {
            get { return _kd; }
            set { _kd = value; }
        }

        public bool EnableLimits
        {
            get { return _enableLimits; }
            set { _enableLimits = value; }
        }

        public float LimitMin
        {
            get { return _limitMin; }
            set { _limitMin = value; }
        }

        public float LimitMax
        {
            get { return _limitMax; }
            set { _limitMax = value; }
        }

        public float Compute(float current, float target, float dt)
        {
            float delta = MathUtils.ShortestDelta(current, target);

            // If the short path from current to target would cross the forbidden arc, steer the
            // long way round instead. Example: delta 30 becomes -330.
            if (_enableLimits && !AngleInArc(current, _limitMin, _limitMax) && ArcIntersect(target, current, _limitMin, _limitMax))
            {
                delta = (360 - MathUtils.Abs(delta)) * MathUtils.Sign(-delta);
            }

            // _errorSum and _lastError persist across calls, so one instance serves one continuous
            // loop. The integral is never clamped.
            _errorSum += (delta * dt);

            // On the first call _lastError is 0, so the derivative term sees the whole error at
            // once. With dt 0 and an unchanged error this is NaN, which is zeroed below.
            float dE = (delta - _lastError) / dt;
            if (float.IsNaN(dE))
            {
                dE = 0;
            }

            float res = (_kp * delta) + (_ki * _errorSum) + (_kd * dE);
            _lastError = delta;

            return res;
        }

        /// <summary>
        /// Checks whether this is a valid angle for the PID controller or not.
        /// </summary>
        /// <param name="angle">Angle to check.</param>
        /// <returns>True if angle is valid, false otherwise.</returns>
        public bool ValidAngle(float angle)
        {
            // Returns false for angles strictly inside the forbidden arc.
            return !(_enableLimits && AngleInArc(angle, _limitMin, _limitMax));
        }

        /// <summary>
        /// Maps any magnitude into [-180, 180]; 540 becomes 180.
        /// </summary>
        float NormalizeAngle(float angle)
        {
            while (angle < -180.0f)
            {
                angle += 360.0f;
            }

            while (angle > 180.0f)
            {
                angle -= 360.0f;
            }

            return angle;
        }

        /// <summary>
        /// Two arcs overlap if any endpoint of one lies inside the other.
        /// </summary>
        bool ArcIntersect(float a1, float a2, float b1, float b2)
        {
            a1 = MathUtils.WrapAngle(a1);
            a2 = MathUtils.WrapAngle(a2);
            b1 = MathUtils.WrapAngle(b1);
            b2 = MathUtils.WrapAngle(b2);
            return AngleInArc(b1, a1, a2) || AngleInArc(b2, a1, a2) || AngleInArc(a1, b1, b2) || AngleInArc(a2, b1, b2);
        }

        /// <summary>
        /// Checks whether a given angle is located in an given angle arc.
        /// </summary>
        /// <param name="b">Angle to check.</param>
        /// <param name="s">Starting angle of the angle arc</param>
        /// <param name="e">Ending angle of the angle arc.</param>
        /// <returns>True if 'b' is in the arc formed from going counter-clockwise of 's' until going clockwise of 'e', false otherwise.</returns>
        bool AngleInArc(float b, float s, float e)
        {
            // Make witness angle 0.
            b = NormalizeAngle(b);
            s = NormalizeAngle(s - b);
            e = NormalizeAngle(e - b);

            // Check if the two sides of the limit are before and after the witness angle respectivelly.
            if (s * e >= 0.0f)
            {
                return false;
            }

            // s = arc angle/2.
            // e = arc angle/2.

            // Then -angleArc/2 < witness < angleArc/2 iff (s - e) < angleArc.
            return (MathUtils.Abs(s - e) < 180.0f);
        }
    }
}
