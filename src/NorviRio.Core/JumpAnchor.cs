/*
 * Scene anchor for a jump pad with a force and an angle; it writes and reads them in binary after
 * the base anchor fields, and Arena indexes it in a spatial hash by its bounds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Neon.Core.IO;

namespace NorviRio.Core
{
	[Serializable]
	public class JumpAnchor : SceneAnchor, ISpatialHashItem
	{
		public const float JUMPER_COLLISION_RADIUS = 1.0f;

		public JumpAnchor()
		{ }

		public float Force = 10.0f;
		public float Angle = 0.0f;

		// Cache this because it generates garbage
		private List<int> _hashList = new List<int>();

		#region Public Members

		[JsonIgnore]
		public AABB2D Bounds => new AABB2D { Center = Position, Extents = new Vector2D(JUMPER_COLLISION_RADIUS, JUMPER_COLLISION_RADIUS) };

		[JsonIgnore]
		public List<int> HashList => _hashList;

		/// <summary>
		/// Flag for internal uses
		/// </summary>
		[JsonIgnore]
		public bool Processed { get; set; }

		/// <summary>
		/// Write order must match Deserialize: base fields, then Force, then Angle.
		/// </summary>
		public override void Serialize(DataWriter dest)
		{
			base.Serialize(dest);
			dest.WriteSingle(Force);
			dest.WriteSingle(Angle);
		}

		public override void Deserialize(DataReader src)
		{
			base.Deserialize(src);
			Force = src.ReadSingle();
			Angle = src.ReadSingle();
		}

		#endregion
	}
}
