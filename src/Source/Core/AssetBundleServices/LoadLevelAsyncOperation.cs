/*
 * Base for scene load operations: a subclass assigns _operation, Request exposes it, and IsDone
 * stays false until that Unity operation reports done.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	public abstract class LoadLevelAsyncOperation : AssetBundleAsyncOperation, IAssetBundleLoadLevelAsyncOperation
	{
		#region PROPERTIES

		public AsyncOperation Request
		{
			get
			{
				return _operation;
			}
		}

		#endregion

		#region METHODS

		public override bool IsDone()
		{
			return _operation != null && _operation.isDone;
		}

		#endregion

		#region PROTECTED

		protected AsyncOperation _operation = null;

		#endregion
	}
}
