/*
 * Base for shape descriptions: it holds the shared placement and collision mask, and the binary
 * record that subclasses extend after these fields.
 */
using Neon.Core.IO;

namespace NorviRio.Core
{
	public abstract class ShapeInfo
	{
		public Vector2D Position;
		public float Angle;
		public abstract AABB2D Bounds { get; }

		public abstract ICollider CreateShape();
		/// <summary>
		/// All bits are set by default.
		/// </summary>
		public int CollisionMask = ~0;

		protected ShapeInfo()
		{
		}

		public virtual void Serialize(DataWriter writer)
		{
			writer.WriteSingle(Position.X);
			writer.WriteSingle(Position.Y);
			writer.WriteSingle(Angle);
			writer.WriteInt32(CollisionMask);
		}

		public virtual void Deserialize(DataReader reader)
		{
			// Reads in the same order Serialize writes: X, Y, Angle, then mask.
			Position.X = reader.ReadSingle();
			Position.Y = reader.ReadSingle();
			Angle = reader.ReadSingle();
			CollisionMask = reader.ReadInt32();
		}
	}
}
