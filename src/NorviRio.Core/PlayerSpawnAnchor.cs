using System;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Demarcates a player spawn location on a map.
	/// </summary>
	[Serializable]
	public class PlayerSpawnAnchor : SceneAnchor
	{
		/// <summary>
		/// Team to which this spawn is reserved (or all)
		/// </summary>
		public GameTeam Team = GameTeam.All;

		public PlayerSpawnAnchor()
		{ }// Serialized reasons

		public override void Serialize(DataWriter dest)
		{
			base.Serialize(dest);
			// Team is narrowed to a byte, then written as a full Int32; Deserialize undoes both
			// casts.
			dest.WriteInt32((byte)Team);
		}

		public override void Deserialize(DataReader src)
		{
			base.Deserialize(src);
			Team = (GameTeam)(byte)src.ReadInt32();
		}
	}
}
