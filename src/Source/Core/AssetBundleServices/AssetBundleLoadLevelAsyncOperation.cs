/*
 * Starts an asynchronous scene load by name, either added to or replacing the open scenes; when
 * activation is withheld, the loaded scene waits until allowSceneActivation turns true.
 */
using UnityEngine.SceneManagement;

namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Loads a scene held by a loaded asset bundle
	/// </summary>
	public sealed class AssetBundleLoadLevelAsyncOperation : LoadLevelAsyncOperation
	{
		#region METHODS

		public AssetBundleLoadLevelAsyncOperation(LoadedAssetBundle bundle, string sceneName, bool isAdditive, bool allowSceneActivation)
		{
			_operation = SceneManager.LoadSceneAsync(sceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			// Null when the scene can't be loaded.
			if (_operation != null)
			{
				_operation.allowSceneActivation = allowSceneActivation;
			}
		}

		#endregion
	}
}
