/*
 * Answers the asset bundle service calls without bundles: assets come from Resources by name,
 * scenes load through SceneManager by name, and bundle names are ignored. Initialize waits one
 * frame, then reports full progress under the platform name. Loaded is always true and HasFailed
 * always false. AssetBundleContains always returns false, and unloading does nothing.
 */
using System;
using System.Collections;
using Source.Core.ResourceServices;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Provides a way to use asset bundle without having to use the asset bundle system in editor.
	/// </summary>
	public sealed class SimulatedAssetBundleService : IAssetBundleService
	{
		public SimulatedAssetBundleService()
		{

		}

		public event DownloadProgessHandler DownloadProgress;

		public bool Loaded { get { return true; } }
		public bool HasFailed { get { return false; } }

		public IEnumerator Initialize(string platform, string cdnURL)
		{
			yield return null;

			if (DownloadProgress != null)
			{
				DownloadProgress(platform, 1f);
			}
		}

		public void Reset() { }

		public void Dispose() { }

		public AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
		{
			var request = new SimulatedAssetAsyncOperation<T>(assetBundleName, assetName);
			return request;
		}

		public LoadLevelAsyncOperation GetSceneAsync(string assetBundleName, string sceneName, bool additive, bool allowSceneActivation)
		{
			var request = new SimulatedLevelAsyncOperation(assetBundleName, sceneName, additive, allowSceneActivation);
			return request;
		}

		public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object
		{
			// Without bundles, the assets of that type that the game has loaded
			onAssetLoaded?.Invoke(UnityEngine.Resources.FindObjectsOfTypeAll<T>());
		}

		public void UnloadAssetBundle(string assetbundleName)
		{
		}

		public bool AssetBundleContains(string assetBundleName, string assetName)
		{
			bool contains = false;
			return contains;
		}
	}
}
