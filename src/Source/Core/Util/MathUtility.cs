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

		/// <summary>
		/// The direction of a vector, in radians counter-clockwise from +X.
		/// </summary>
		public static float GetAngle(Vector2 direction)
		{
			return Mathf.Atan2(direction.y, direction.x);
		}

		public static float ToDegrees(float radians)
		{
			return radians * Mathf.Rad2Deg;
		}

		/// <summary>
		/// A simulation angle (degrees counter-clockwise from +X; the simulation's Y axis points up, as its
		/// gravity pulls towards -Y) as a Y-up view angle in [0, 360).
		/// </summary>
		public static float ConvertNeonToYUpAngle(float angle)
		{
			angle %= 360f;
			return angle < 0f ? angle + 360f : angle;
		}
	}
}
