using UnityEngine;

namespace Source.Game.Util
{
	/// <summary>
	/// Used for <see cref="BatchedResourceBehaviour"/>s to use to set the contents of a material with the data it needs.
	/// </summary>
	public interface IBatchObject
	{
		string BatchID { get; }

		/// <summary>
		/// Receives the batch material together with this object's atlas region.
		/// </summary>
		void SetBatchInfo(Material batchMaterial, RegionAtlas regionInfo);
	}
}
