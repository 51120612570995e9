using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// The load of a scene from an asset bundle
	/// </summary>
	public interface IAssetBundleLoadLevelAsyncOperation
	{
		/// <summary>
		/// The underlying Unity operation; IsDone reports whether it has finished.
		/// </summary>
		AsyncOperation Request { get; }

		bool IsDone();
	}
}
