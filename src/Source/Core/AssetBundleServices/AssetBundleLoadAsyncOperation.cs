namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// The load of one asset; Asset holds it once the operation is done
	/// </summary>
	public abstract class AssetBundleLoadAsyncOperation<T> : AssetBundleAsyncOperation where T : UnityEngine.Object
	{
		#region PROPERTIES

		/// <summary>
		/// Null until done; subclasses set _asset or override this getter.
		/// </summary>
		public virtual T Asset
		{
			get
			{
				return _asset;
			}
		}

		#endregion

		#region PROTECTED

		protected T _asset = null;

		#endregion
	}
}
