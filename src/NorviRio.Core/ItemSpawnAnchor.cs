using Neon.Core.IO;

namespace NorviRio.Core
{
	public sealed class ItemSpawnAnchor : SceneAnchor
	{
		/// <summary>
		/// The item type to spawn.
		/// </summary>
		public SpawnItemType ItemType;

		/// <summary>
		/// Minimum delay to spawn item when the game starts.
		/// </summary>
		public float MinInitialSpawnTime = 10;

		/// <summary>
		/// Max delay to spawn item when the game starts.
		/// </summary>
		public float MaxInitialSpawnTime = 10;

		/// <summary>
		/// Time to respawn item after it was killed.
		/// </summary>
		public float RespawnTime = 10;

		public ItemSpawnAnchor()
		{ }

		/// <summary>
		/// Base fields come first; Deserialize must read ItemType and the three times in this same
		/// order.
		/// </summary>
		public override void Serialize(DataWriter dest)
		{
			base.Serialize(dest);

			dest.WriteInt32((int)ItemType);
			// Min and max both default to 10, giving a fixed start delay until they are changed.
			dest.WriteSingle(MinInitialSpawnTime);
			dest.WriteSingle(MaxInitialSpawnTime);
			dest.WriteSingle(RespawnTime);
		}

		public override void Deserialize(DataReader src)
		{
			base.Deserialize(src);

			ItemType = (SpawnItemType)src.ReadInt32();
			MinInitialSpawnTime = src.ReadSingle();
			MaxInitialSpawnTime = src.ReadSingle();
			RespawnTime = src.ReadSingle();
		}
	}
}
