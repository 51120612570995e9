/*
 * Loads the asset from Resources by name as soon as the operation is created, ignoring the bundle
 * name, so IsDone can report completion at once.
 */
using Source.Core.StorageServices;

using UnityEngine.Assertions;

using Debug = UnityEngine.Debug;

using UnityObject = UnityEngine.Object;

namespace Source.Core.AssetBundleServices
{
	public sealed class SimulatedAssetAsyncOperation<T> : AssetBundleLoadAsyncOperation<T> where T : UnityEngine.Object
	{
		public SimulatedAssetAsyncOperation(string assetBundle, string assetName)
		{
			_asset = UnityEngine.Resources.Load<T>(assetName);
		}

		public override bool IsDone()
		{
			return true;
		}
	}
}
