/*
 * Groups several polygon descriptions into one static collider. It merges their boxes for the
 * bounds and writes each polygon's full record after the base fields.
 */
using System.Collections.Generic;
using Neon.Core.IO;

namespace NorviRio.Core
{
	public sealed class StaticPolygonShapeInfo : ShapeInfo
	{
		public List<PolygonShapeInfo> Polygons = new List<PolygonShapeInfo>();

		public StaticPolygonShapeInfo()
		{
		}

		public override AABB2D Bounds
		{
			get
			{
				// With no polygons, an empty default box is returned; otherwise the first box is
				// grown to cover every other one.
				if (Polygons.Count == 0)
				{
					return new AABB2D();
				}

				var bounds = Polygons[0].Bounds;

				for (int i = 1; i < Polygons.Count; i++)
				{
					bounds.Encompass(Polygons[i].Bounds);
				}

				return bounds;
			}
		}

		public override ICollider CreateShape()
		{
			// Each polygon keeps its own Position, Angle and mask; this object's Position and
			// Angle are not applied to them.
			var shape = new StaticPolygonCollision(Bounds, 32, 32);
			shape.ColliderMask = this.CollisionMask;
			for (int i = 0; i < Polygons.Count; i++)
			{
				shape.AddContour(Polygons[i].Contour, Polygons[i].Position, Polygons[i].Angle, Polygons[i].CollisionMask);
			}
			return shape;
		}

		public override void Serialize(DataWriter writer)
		{
			base.Serialize(writer);
			writer.WriteInt32(Polygons.Count);
			foreach (var p in Polygons)
			{
				p.Serialize(writer);
			}
		}

		public override void Deserialize(DataReader reader)
		{
			base.Deserialize(reader);
			int count = reader.ReadInt32();
			Polygons.Clear();
			Polygons.Capacity = count;
			for (int i = 0; i < count; i++)
			{
				var p = new PolygonShapeInfo();
				p.Deserialize(reader);
				Polygons.Add(p);
			}
		}
	}
}
