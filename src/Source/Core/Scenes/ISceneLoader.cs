using Source.Game.UI.Menus;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Source.Core.Scenes
{
    /// <summary>
    /// Same signature as SceneLoadedHandler below, but the two are distinct delegate types. A
    /// variable of one can't be assigned to the other, although one method can be subscribed to
    /// both.
    /// </summary>
    public delegate void SceneChangedHandler(string oldScene, string newScene);

    /// <summary>
    /// Not the parameterless SceneLoadedHandler in Source.Core.ResourceServices. Files importing
    /// both namespaces must qualify the name.
    /// </summary>
    public delegate void SceneLoadedHandler(string oldScene, string newScene);

    /// <summary>
    /// Scene Loader used to load Unity Scenes from asset bundles containing game and code to set UI specified into bundles.
    /// </summary>
    public interface ISceneLoader : IDisposable
    {
        /// <summary>
        /// Handlers receive the old and new scene names.
        /// </summary>
        event SceneLoadedHandler SceneLoaded;

        /// <summary>
        /// Uses the same pair of arguments as SceneLoaded, old scene then new scene.
        /// </summary>
        event SceneChangedHandler SceneChanged;

        /// <summary>
        /// Set when scene is loading, used to test if a scene can be changed or not.
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Load Scene for the given menu name
        /// </summary>
        /// <param name="menu">Menu to Load Scene</param>
        void LoadMenuScene(ScreenId menu);

        /// <summary>
        /// Asynchronous load scene using coroutines from unity, 
        /// yield return to wait for scene to be loaded.
        /// </summary>
        /// <param name="menu">Menu to Load Scene</param>
        IEnumerator LoadMenuSceneAsync(ScreenId menu);

        /// <summary>
        /// Load scene with a given name
        /// </summary>
        /// <param name="sceneName">scene asset bundle name to load</param>
        /// <param name="mode">configuration mode: single or additive</param>
        void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single);

        /// <summary>
        /// Load scene with a given name
        /// </summary>
        /// <param name="sceneName">scene asset bundle name to load</param>
        /// <param name="mode">configuration mode: single or additive</param>
        IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Additive);
        
        /// <summary>
        /// Unload a given named scene, with a given load mode 
        /// </summary>
        /// <param name="sceneName">name of scene to unload</param>
        /// <returns>AsyncOperation to yield on</returns>
        AsyncOperation UnloadScene(string sceneName);

        /// <summary>
        /// Flag to denote whether scene is loaded or not
        /// </summary>
        /// <returns>isLoaded</returns>
        bool HasScene(string sceneName);
    }
}
