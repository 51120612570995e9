/*
 * Starts an asynchronous load of one asset from a loaded bundle for a coroutine to wait on;
 * without a bundle no request starts, so it is done at once with a null asset.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Loads one asset from a loaded asset bundle
	/// </summary>
	public class AssetBundleLoadAssetAsyncOperation<T> : AssetBundleLoadAsyncOperation<T> where T : UnityEngine.Object
	{
		#region PROPERTIES

		public override T Asset
		{
			get
			{
				// Null until the request finishes.
				return _request != null && _request.isDone ? _request.asset as T : null;
			}
		}

		#endregion

		#region METHODS

		public AssetBundleLoadAssetAsyncOperation(LoadedAssetBundle bundle, string assetName)
		{
			if (bundle != null && bundle.Bundle != null)
			{
				_request = bundle.Bundle.LoadAssetAsync<T>(assetName);
			}
		}

		public override bool IsDone()
		{
			return _request == null || _request.isDone;
		}

		#endregion

		#region PRIVATE

		private AssetBundleRequest _request;

		#endregion
	}
}
