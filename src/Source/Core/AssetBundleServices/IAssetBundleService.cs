using System.Collections;
using Source.Core.ResourceServices;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Downloads the asset bundles of a platform and loads assets and scenes from them
	/// </summary>
	public interface IAssetBundleService
	{
		/// <summary>
		/// True once Initialize has loaded the manifest and its bundles
		/// </summary>
		bool Loaded { get; }

		/// <summary>
		/// Loads the manifest of the given platform and every bundle it names, from the CDN or from storage when offline
		/// </summary>
		IEnumerator Initialize(string platform, string cdnURL);

		/// <summary>
		/// Null when the bundle is not loaded; each call adds a reference to the bundle.
		/// </summary>
		AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName) where T : UnityEngine.Object;

		LoadLevelAsyncOperation GetSceneAsync(string assetBundleName, string sceneName, bool additive, bool allowSceneActivation);

		/// <summary>
		/// The callback runs only after Initialize finishes, and only if the bundle is loaded.
		/// </summary>
		void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object;

		void UnloadAssetBundle(string assetbundleName);

		bool AssetBundleContains(string assetBundleName, string assetName);
	}
}
