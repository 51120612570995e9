using System.Collections;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// An asset bundle load that a coroutine can wait on: it yields every frame until IsDone
	/// </summary>
	public abstract class AssetBundleAsyncOperation : IEnumerator
	{
		#region PROPERTIES

		public object Current
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region METHODS

		/// <summary>
		/// True while not done, so a coroutine yielding this waits one frame per step.
		/// </summary>
		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public abstract bool IsDone();

		#endregion
	}
}
