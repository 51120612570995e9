using UnityEngine;

namespace Source.Core.Util
{
	/// <summary>
	/// Angle helpers for the client's views of the simulation.
	/// </summary>
	public static class MathUtility
	{
		public static float Cos(float radians)
		{
			return Mathf.Cos(radians);
		}

		public static float Sin(float radians)
		{
			return Mathf.Sin(radians);
		}

		public static float Tan(float radians)
		{
			return Mathf.Tan(radians);
		}

		public static float Atan2(float y, float x)
		{
			return Mathf.Atan2(y, x);
		}

		public static float ToSeconds(this int milliseconds)
		{
			return milliseconds * 0.001f;
		}

		public static float ToDegrees(float radians)
		{
			return radians * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Maps a value from one range onto another, linearly (not clamped).
		/// </summary>
		public static float RemapNumber(float value, float fromMin, float fromMax, float toMin, float toMax)
		{
			return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
		}

		/// <summary>
		/// The direction of a vector, in radians counter-clockwise from +X.
		/// </summary>
		public static float GetAngle(Vector2 direction)
		{
			return Mathf.Atan2(direction.y, direction.x);
		}

		/// <summary>
		/// The direction of to, in degrees counter-clockwise from +X in [0, 360): the direction of from turned by
		/// the signed angle from from to to. The input devices pass Vector2.up as from and hand the result to the
		/// simulation as the aim angle, which it applies as Vector2D.Rotate(+X, angle).
		/// </summary>
		public static float GetAngle(Vector2 from, Vector2 to)
		{
			float turn = Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y);
			return ConvertNeonToYUpAngle((GetAngle(from) + turn) * Mathf.Rad2Deg);
		}

		/// <summary>
		/// A simulation angle (degrees counter-clockwise from +X; the simulation's Y axis points up, as its
		/// gravity pulls towards -Y) as a Y-up view angle in [0, 360).
		/// </summary>
		public static float ConvertNeonToYUpAngle(this float angle)
		{
			angle %= 360f;
			return angle < 0f ? angle + 360f : angle;
		}
	}
}
