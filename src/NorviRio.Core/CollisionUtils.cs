using System;
using System.Collections.Generic;
using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// Sweep and raycast maths for circles, segments and collider sets.
	/// </summary>
	public static class CollisionUtils
	{
		const float Epsilon = 1e-6f;

		/// <summary>
		/// Sweeps a moving circle against another moving circle.
		/// </summary>
		/// <param name="t">Fraction of <paramref name="delta"/> travelled at first contact (0 when they already overlap, 1 when they don't meet).</param>
		public static bool SweepCircleCircle(ref Vector2D start, float radius, ref Vector2D delta, ref Vector2D circlePos, float circleRadius, ref Vector2D circleVel, out float t)
		{
			Vector2D d = delta - circleVel;
			Vector2D m = start - circlePos;
			float r = radius + circleRadius;
			float c = Vector2D.Dot(m, m) - r * r;
			if (c <= 0f)
			{
				t = 0f;
				return true;
			}
			float a = Vector2D.Dot(d, d);
			float b = Vector2D.Dot(m, d);
			if (a < Epsilon || b >= 0f)
			{
				t = 1f;
				return false;
			}
			float disc = b * b - a * c;
			if (disc < 0f)
			{
				t = 1f;
				return false;
			}
			float hitT = (-b - (float)Math.Sqrt(disc)) / a;
			if (hitT < 0f || hitT > 1f)
			{
				t = 1f;
				return false;
			}
			t = hitT;
			return true;
		}

		/// <summary>
		/// Sweeps a circle from start along delta against the segment a-b.
		/// Contacts the circle is moving away from are ignored, so a circle resting on a surface can leave it.
		/// </summary>
		/// <param name="t">Fraction of delta at first contact.</param>
		/// <param name="normal">Contact normal, pointing from the segment towards the circle.</param>
		/// <param name="point">Contact point on the segment.</param>
		public static bool SweepCircleSegment(ref Vector2D start, float radius, ref Vector2D delta, ref Vector2D a, ref Vector2D b, out float t, out Vector2D normal, out Vector2D point)
		{
			t = 1f;
			normal = Vector2D.Zero;
			point = Vector2D.Zero;
			bool found = false;

			Vector2D ab = b - a;
			float abLenSq = Vector2D.Dot(ab, ab);

			// The segment's face.
			if (abLenSq > Epsilon)
			{
				float abLen = (float)Math.Sqrt(abLenSq);
				Vector2D dir = ab / abLen;
				Vector2D n = new Vector2D(-dir.Y, dir.X);
				float dist = Vector2D.Dot(start - a, n);
				if (dist < 0f)
				{
					n = -n;
					dist = -dist;
				}
				float approach = Vector2D.Dot(delta, n);
				if (approach < 0f)
				{
					float faceT = dist <= radius ? 0f : (dist - radius) / -approach;
					if (faceT <= 1f)
					{
						Vector2D centre = start + delta * faceT;
						float along = Vector2D.Dot(centre - a, dir);
						if (along >= 0f && along <= abLen)
						{
							t = faceT;
							normal = n;
							point = a + dir * along;
							found = true;
						}
					}
				}
			}

			// The segment's end points.
			float endT;
			Vector2D zero = Vector2D.Zero;
			if (SweepCircleCircle(ref start, radius, ref delta, ref a, 0f, ref zero, out endT) && (!found || endT < t))
			{
				Vector2D n = (start + delta * endT - a).Normalized;
				if (Vector2D.Dot(delta, n) < 0f)
				{
					t = endT;
					normal = n;
					point = a;
					found = true;
				}
			}
			if (SweepCircleCircle(ref start, radius, ref delta, ref b, 0f, ref zero, out endT) && (!found || endT < t))
			{
				Vector2D n = (start + delta * endT - b).Normalized;
				if (Vector2D.Dot(delta, n) < 0f)
				{
					t = endT;
					normal = n;
					point = b;
					found = true;
				}
			}

			if (!found)
				t = 1f;
			return found;
		}

		/// <summary>
		/// Sweeps a circle through a set of colliders, returning the nearest hit.
		/// </summary>
		public static bool SweepCircleCollisionSet(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, List<ICollider> set, out RayHit2D hit)
		{
			hit = new RayHit2D();
			bool found = false;
			for (int i = 0; i < set.Count; ++i)
			{
				RayHit2D candidate;
				if (set[i] != null && set[i].SweepCircle(ref sweepStart, ref sweepEnd, radius, mask, out candidate) && (!found || candidate.Distance < hit.Distance))
				{
					hit = candidate;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Sweeps a circle through a set of colliders, adding every hit to the output list.
		/// </summary>
		public static void SweepCircleCollisionSetAll(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, List<ICollider> set, List<RayHit2D> outHits)
		{
			for (int i = 0; i < set.Count; ++i)
			{
				RayHit2D candidate;
				if (set[i] != null && set[i].SweepCircle(ref sweepStart, ref sweepEnd, radius, mask, out candidate))
					outHits.Add(candidate);
			}
		}

		/// <summary>
		/// Raycasts a set of colliders, returning the nearest hit.
		/// </summary>
		public static bool RaycastCollisionSet(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, List<ICollider> set, out RayHit2D hit)
		{
			hit = new RayHit2D();
			bool found = false;
			for (int i = 0; i < set.Count; ++i)
			{
				RayHit2D candidate;
				if (set[i] != null && set[i].Raycast(ref rayStart, ref rayEnd, mask, out candidate) && (!found || candidate.Distance < hit.Distance))
				{
					hit = candidate;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Whether a ray hits anything in a set of colliders.
		/// </summary>
		public static bool RaycastCollisionSet(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, List<ICollider> set)
		{
			RayHit2D hit;
			return RaycastCollisionSet(ref rayStart, ref rayEnd, mask, set, out hit);
		}

		/// <summary>
		/// Distance from a point to the line (or segment) a-b.
		/// </summary>
		public static float DistanceToLine(ref Vector2D point, ref Vector2D a, ref Vector2D b, bool clampToSegment)
		{
			Vector2D ab = b - a;
			float lenSq = Vector2D.Dot(ab, ab);
			if (lenSq < Epsilon)
				return (point - a).Magnitude;
			float t = Vector2D.Dot(point - a, ab) / lenSq;
			if (clampToSegment)
				t = Math.Max(0f, Math.Min(1f, t));
			return (point - (a + ab * t)).Magnitude;
		}

		/// <summary>
		/// Sweeps a circle against a closed or open chain of edges, filling a hit with the nearest contact.
		/// </summary>
		internal static bool SweepEdges(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, IList<Vector2D> p1, IList<Vector2D> p2, ICollider collider, out RayHit2D hit)
		{
			hit = new RayHit2D();
			Vector2D delta = sweepEnd - sweepStart;
			bool found = false;
			float bestT = 1f;
			for (int i = 0; i < p1.Count; ++i)
			{
				Vector2D a = p1[i];
				Vector2D b = p2[i];
				float t;
				Vector2D normal, point;
				if (SweepCircleSegment(ref sweepStart, radius, ref delta, ref a, ref b, out t, out normal, out point) && (!found || t < bestT))
				{
					bestT = t;
					found = true;
					hit.Normal = normal;
					hit.Point = point;
				}
			}
			if (found)
			{
				hit.Distance = delta.Magnitude * bestT;
				hit.HitCollider = collider;
			}
			return found;
		}

		/// <summary>
		/// Even-odd point in polygon test.
		/// </summary>
		internal static bool PointInPolygon(Vector2D point, Vector2D[] poly)
		{
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				if ((poly[i].Y > point.Y) != (poly[j].Y > point.Y) &&
					point.X < (poly[j].X - poly[i].X) * (point.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
					inside = !inside;
			}
			return inside;
		}
	}
}
