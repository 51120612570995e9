using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// Result of a raycast or circle sweep against a collider.
	/// </summary>
	public struct RayHit2D
	{
		/// <summary>Distance travelled along the ray/sweep before contact.</summary>
		public float Distance;
		/// <summary>Contact point on the collider's surface.</summary>
		public Vector2D Point;
		/// <summary>Surface normal at the contact.</summary>
		public Vector2D Normal;
		/// <summary>The collider that was hit.</summary>
		public ICollider HitCollider;
	}
}
