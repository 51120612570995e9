using Newtonsoft.Json;
using Neon.Core.IO;

namespace NorviRio.Core
{
	public class SceneAnchor
	{
		public SceneAnchor(string name, string tag, Vector2D position)
		{
			Name = name;
			Tag = tag;
			Position = position;
		}

		/// <summary>
		/// Leaves Name and Tag null and Position at the origin until set or deserialized.
		/// </summary>
		public SceneAnchor()
		{
			Name = null;
			Tag = null;
			Position = Vector2D.Zero;
		}

		/// <summary>
		/// Gets or sets multi-purpose tags. Tags are handled by the host and
		/// are used to provide certain global properties for elements.
		/// </summary>
		public string Tag { get; set; }

		/// <summary>
		/// The name of the anchor.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The anchor's game world position.
		/// </summary>
		public Vector2D Position { get; set; }

		/// <summary>
		/// Written order is Tag, Name, X, Y; derived anchors append their fields after these, so
		/// Deserialize must match exactly.
		/// </summary>
		public virtual void Serialize(DataWriter dest)
		{
			dest.WriteString(Tag);
			dest.WriteString(Name);
			dest.WriteSingle(Position.X);
			dest.WriteSingle(Position.Y);
		}

		public virtual void Deserialize(DataReader src)
		{
			Tag = src.ReadString();
			Name = src.ReadString();
			var x = src.ReadSingle();
			var y = src.ReadSingle();
			Position = new Vector2D(x, y);
		}
	}
}
