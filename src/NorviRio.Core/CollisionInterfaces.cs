using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// A shape that can tell whether a point lies inside it.
	/// </summary>
	public interface IPointTestable
	{
		bool ContainsPoint(Vector2D point);
	}

	/// <summary>
	/// A shape that rays can be cast against.
	/// </summary>
	public interface IRaycastable
	{
		bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit);
	}

	/// <summary>
	/// A shape that circles can be swept against.
	/// </summary>
	public interface ICircleSweepTest
	{
		bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit);
	}

	/// <summary>
	/// A shape that can be tested for overlap with a circle.
	/// </summary>
	public interface ICircleTestable
	{
		bool IntersectCircle(Vector2D point, float radius);
	}

	/// <summary>
	/// A collision shape: sweeps, raycasts and point tests.
	/// </summary>
	public interface ICollider : ICircleSweepTest, IRaycastable, IPointTestable
	{
		// Shapes without an inside (the arena as a whole) contain no point.
		bool IPointTestable.ContainsPoint(Vector2D point)
		{
			return false;
		}
	}

	/// <summary>
	/// Marks colliders that belong to the static level geometry.
	/// </summary>
	public interface IStaticCollider
	{
	}

	/// <summary>
	/// An item that can be stored in a spatial hash.
	/// </summary>
	public interface ISpatialHashItem
	{
		AABB2D Bounds { get; }
		System.Collections.Generic.List<int> HashList { get; }
		bool Processed { get; set; }
	}
}
