using System.Collections.Generic;
using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// A closed polygon placed in the world (position and rotation in degrees).
	/// </summary>
	public sealed class PolygonCollider : ICollider, IStaticCollider
	{
		private readonly Vector2D[] _points;
		private readonly List<Vector2D> _p1 = new List<Vector2D>();
		private readonly List<Vector2D> _p2 = new List<Vector2D>();

		/// <summary>
		/// Layers this collider is on; queries whose mask shares no bit with it pass through.
		/// </summary>
		public int ColliderMask = ~0;

		public PolygonCollider(Vector2D[] contour, Vector2D position, float angle)
		{
			var basis = Matrix2x2.Rotation(angle);
			_points = new Vector2D[contour.Length];
			for (int i = 0; i < contour.Length; i++)
				_points[i] = basis * contour[i] + position;
			for (int i = 0; i < _points.Length; i++)
			{
				_p1.Add(_points[i]);
				_p2.Add(_points[(i + 1) % _points.Length]);
			}
		}

		public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
		{
			if ((ColliderMask & mask) == 0)
			{
				hit = new RayHit2D();
				return false;
			}
			return CollisionUtils.SweepEdges(ref sweepStart, ref sweepEnd, radius, _p1, _p2, this, out hit);
		}

		public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
		{
			return SweepCircle(ref rayStart, ref rayEnd, 0f, mask, out hit);
		}

		public bool ContainsPoint(Vector2D point)
		{
			return CollisionUtils.PointInPolygon(point, _points);
		}
	}
}
