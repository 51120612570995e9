/*
 * Starts loading the named scene through SceneManager on construction, ignoring the bundle name;
 * with allowSceneActivation false, Unity holds the scene back from activating until the flag is
 * set through Request.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;

using UnityObject = UnityEngine.Object;

namespace Source.Core.AssetBundleServices
{
	public sealed class SimulatedLevelAsyncOperation : LoadLevelAsyncOperation
	{
		#region METHODS

		public SimulatedLevelAsyncOperation(string assetbundleName, string sceneName, bool isAdditive, bool allowSceneActivation)
		{
			_operation = SceneManager.LoadSceneAsync(sceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			_operation.allowSceneActivation = allowSceneActivation;
		}

		#endregion
	}
}
