using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Loads the AssetBundleManifest from a platform's manifest bundle
	/// </summary>
	public sealed class AssetBundleManifestAsyncOperation : AssetBundleLoadAssetAsyncOperation<AssetBundleManifest>
	{
		/// <summary>
		/// Initialize passes AssetBundleUtility.AssetBundleManifestName as the asset name.
		/// </summary>
		public AssetBundleManifestAsyncOperation(LoadedAssetBundle bundle, string assetName) : base(bundle, assetName)
		{
		}
	}
}
