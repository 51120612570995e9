/*
 * Describes one polygon collider as local-space points placed by the inherited Position and Angle.
 * It computes the polygon's world-space box, builds a PolygonCollider from it, and reads and
 * writes the points after the base shape fields.
 */
using Neon.Core.IO;

namespace NorviRio.Core
{
	public sealed class PolygonShapeInfo : ShapeInfo
	{
		public Vector2D[] Contour;

		public PolygonShapeInfo()
		{
		}

		public override AABB2D Bounds
		{
			get
			{
				// Each point is rotated by Angle and then shifted by Position. With Angle 0,
				// Position (5,5) and points (0,0),(2,1), min is (5,5) and max is (7,6). Contour
				// must hold at least one point, or Contour[0] throws.
				var basis = Matrix2x2.Rotation(Angle);

				var min = basis * Contour[0] + Position;
				var max = min;

				for (int i = 0; i < Contour.Length; i++)
				{
					var p = basis * Contour[i] + Position;

					min.X = MathUtils.Min(min.X, p.X);
					min.Y = MathUtils.Min(min.Y, p.Y);

					max.X = MathUtils.Max(max.X, p.X);
					max.Y = MathUtils.Max(max.Y, p.Y);
				}

				AABB2D bb = new AABB2D();
				bb.FromMinMax(min, max);
				return bb;
			}
		}

		public override ICollider CreateShape()
		{
			return new PolygonCollider(Contour, Position, Angle) { ColliderMask = CollisionMask };
		}

		public override void Serialize(DataWriter writer)
		{
			base.Serialize(writer);
			// Encode the polygon.
			writer.WriteInt32(Contour.Length);
			for (int i = 0; i < Contour.Length; i++)
			{
				writer.WriteSingle(Contour[i].X);
				writer.WriteSingle(Contour[i].Y);
			}
		}

		public override void Deserialize(DataReader reader)
		{
			base.Deserialize(reader);
			// Decode the polygon.
			int np = reader.ReadInt32();
			// The array is replaced on each read and sized by the count that Serialize wrote.
			Contour = new Vector2D[np];
			for (int i = 0; i < np; i++)
			{
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				Contour[i] = new Vector2D(x, y);
			}
		}
	}
}
