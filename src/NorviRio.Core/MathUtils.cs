/*
 * Float math helpers. They wrap System.Math calls and cast the results to float, and provide min,
 * max and clamp, degree-based angle wrapping and interpolation, grid snapping, and fixed-step
 * encoding of floats into integers.
 */
using System;

namespace NorviRio.Core
{
    public static class MathUtils
    {
        /// <summary>
        /// This value equals float.Epsilon, the smallest positive float. As a result, Sign, NonZero
        /// and ApproximatelyZero treat only zero and plus or minus EPSILON as zero.
        /// </summary>
        public const float EPSILON = 1.401298E-45f;
        public const float PI = 3.14159274f;
        public const float Deg2Rad = 0.0174532924f;
        /// <summary>
        /// Rad2Deg is the reciprocal of Deg2Rad, and the remaining constants are aliases of these
        /// two.
        /// </summary>
        public const float Rad2Deg = 1 / Deg2Rad;
        public const float DegreeToRadian = Deg2Rad;
        public const float DegPerRad = Rad2Deg;
        public const float ToDegrees = Rad2Deg;
        public const float ToRadians = Deg2Rad;

        public const float Infinity = float.PositiveInfinity;

        public static float Sign(float input)
        {
            if (input > EPSILON)
            {
                return 1.0f;
            }
            else if (input < -EPSILON)
            {
                return -1.0f;
            }

            return 0.0f;
        }

        public static float Clamp01(float input)
        {
            return Clamp(input, 0.0f, 1.0f);
        }

        public static float Clamp(float input, float min, float max)
        {
            if (input < min)
            {
                return min;
            }

            if (input > max)
            {
                return max;
            }

            return input;
        }

        public static float Pow(float input, float exp)
        {
            return (float) Math.Pow(input, exp);
        }

        public static float Floor(float input)
        {
            return (float) Math.Floor(input);
        }

        public static float Ceil(float input)
        {
            return (float) Math.Ceiling(input);
        }

        public static float Min(float lhs, float rhs)
        {
            return lhs <= rhs ? lhs : rhs;
        }

        public static int Min(int lhs, int rhs)
        {
            return lhs <= rhs ? lhs : rhs;
        }

        public static float Max(float lhs, float rhs)
        {
            return lhs >= rhs ? lhs : rhs;
        }

        public static int Max(int lhs, int rhs)
        {
            return lhs >= rhs ? lhs : rhs;
        }

        public static float Sqrt(float input)
        {
            return (float) Math.Sqrt(input);
        }

        public static float Abs(float input)
        {
            if (input >= 0.0f)
            {
                return input;
            }

            return -input;
        }

        public static float Cos(float input)
        {
            return (float) Math.Cos(input);
        }

        public static float Acos(float input)
        {
            return (float) Math.Acos(input);
        }

        public static float Sin(this float input)
        {
            return (float) Math.Sin(input);
        }

        public static float Atan(float d)
        {
            return (float) Math.Atan(d);
        }

        public static float Atan2(float y, float x)
        {
            return (float) Math.Atan2(y, x);
        }

        /// <summary>
        /// Moves an angle in degrees into 0..360 by whole turns. -30 becomes 330 and 725 becomes 5,
        /// while exactly 360 stays 360.
        /// </summary>
        public static float WrapAngle(this float angle)
        {
            while (angle < 0.0f)
            {
                angle += 360.0f;
            }

            while (angle > 360.0f)
            {
                angle -= 360.0f;
            }

            return angle;
        }

        /// <summary>
        /// t is not clamped, so values outside 0..1 extrapolate past either end.
        /// </summary>
        public static float Lerp(float lhs, float rhs, float t)
        {
            float dif = rhs - lhs;
            return lhs + (dif * t);
        }

        public static double Lerp(double lhs, double rhs, double t)
        {
            double dif = rhs - lhs;
            return lhs + (dif * t);
        }

        /// <summary>
        /// Returns the signed turn from lhs to rhs in degrees, within -180..180. From 350 to 10 the
        /// raw difference -340 becomes 20; from 10 to 350 it becomes -20.
        /// </summary>
        public static float ShortestDelta(float lhs, float rhs)
        {
            lhs = WrapAngle(lhs);
            rhs = WrapAngle(rhs);
            float diff = rhs - lhs;

            if (diff > 180f)
            {
                diff = -(360f - diff);
            }
            else if (diff < -180f)
            {
                diff = 360f + diff;
            }

            return diff;
        }

        /// <summary>
        /// Uses the same shortest-turn difference as ShortestDelta and then wraps the result. From
        /// 350 to 10 at t 0.25 this gives 355.
        /// </summary>
        public static float LerpAngle(float lhs, float rhs, float t)
        {
            lhs = WrapAngle(lhs);
            rhs = WrapAngle(rhs);
            float diff = rhs-lhs;

            if (diff > 180f)
            {
                diff = -(360f - diff);
            }
            else if (diff < -180f)
            {
                diff = 360f + diff;
            }
            return WrapAngle(lhs + (diff * t));
        }

        /// <summary>
        /// Snaps each component down to a multiple of precision, toward negative infinity. (1.27,
        /// -0.3) with precision 0.5 gives (1.0, -0.5).
        /// </summary>
        public static Vector2D QuantizeVector(Vector2D vector, float precision)
        {
            vector /= precision;
            vector.X = Floor(vector.X);
            vector.Y = Floor(vector.Y);
            return vector * precision;
        }

        public static bool NonZero(this float value)
        {
            return (value > EPSILON || value < -EPSILON);
        }

        public static bool ApproximatelyZero(this float value)
        {
            return (value <= EPSILON && value >= -EPSILON);
        }

        /// <summary>
        /// Counts whole precision steps, rounding down, so 0.257 at precision 0.01 encodes to 25.
        /// </summary>
        public static int EncodeFloat(float value, float precision)
        {
            return (int)Math.Floor(value / precision);
        }

        /// <summary>
        /// Maps the value into 0..1 across min..max before counting steps, so 5 in 0..10 at
        /// precision 0.01 encodes to 50. Values outside the range throw, as does a range whose max
        /// is not above min.
        /// </summary>
        public static int EncodeFloat(float value, float min, float max, float precision)
        {
            if (value < min || value > max)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (max <= min)
            {
                throw new ArgumentOutOfRangeException();
            }

            value = ((value - min) / (max - min));
            return EncodeFloat(value, precision);
        }

        public static float DecodeFloat(int encoded, float precision)
        {
            return (float)encoded * precision;
        }

        /// <summary>
        /// Reverses the ranged encoding and returns the lower edge of the step. 50 at precision
        /// 0.01 in 0..10 decodes to 5. Any value rounded down during encoding comes back up to one
        /// step low.
        /// </summary>
        public static float DecodeFloat(int encoded, float min, float max, float precision)
        {
            if (max <= min)
            {
                throw new ArgumentOutOfRangeException();
            }

            float temp = DecodeFloat(encoded, precision); //0-1
            return min + (temp * (max - min));
        }
    }
}
