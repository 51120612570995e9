/*
 * Wraps a loaded AssetBundle with a manual reference count that starts at zero; AssetBundleService
 * raises it on each lookup and unloads the bundle when the count falls back to zero.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	public class LoadedAssetBundle
	{
		#region PROPERTIES

		public AssetBundle Bundle => _bundle;

		public int ReferenceCount
		{
			get { return _referenceCount; }
			set { _referenceCount = value; }
		}

		#endregion

		#region METHODS

		public LoadedAssetBundle(AssetBundle bundle)
		{
			_bundle = bundle;
			_referenceCount = 0;
		}

		public void IncreaseReferenceCount()
		{
			_referenceCount++;
		}

		public bool Contains(string assetName)
		{
			return _bundle != null ? _bundle.Contains(assetName) : false;
		}

		#endregion

		#region PRIVATE

		private int _referenceCount;
		private AssetBundle _bundle;

		#endregion
	}
}
