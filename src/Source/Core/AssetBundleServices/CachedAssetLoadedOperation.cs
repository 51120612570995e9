namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// An asset load that is already done: the asset came from the resource cache
	/// </summary>
	public sealed class CachedAssetLoadedOperation<T> : AssetBundleLoadAsyncOperation<T> where T : UnityEngine.Object
	{
		public CachedAssetLoadedOperation(T asset)
		{
			_asset = asset;
		}

		/// <summary>
		/// Always done: MoveNext is false at once and Asset is set in the constructor.
		/// </summary>
		public override bool IsDone()
		{
			return true;
		}
	}
}
