using System;
using System.Collections;
using SBM.Tuples;
using Source.Core.AssetBundleServices;
using UnityEngine;

namespace Source.Core.ResourceServices
{
    /// <summary>
    /// A parameterless SceneLoadedHandler is also declared, with two string arguments, in
    /// Source.Core.Scenes. A file importing both namespaces must qualify the name.
    /// </summary>
    public delegate void SceneLoadedHandler();

    /// <summary>
    /// Service that loads AssetBundles
    /// and provides the underlying loaded Prefabs, Materials, Assets, etc.
    /// </summary>
    public interface IResourceService : IDisposable
    {
        /// <summary>
        /// Initialize the resource service to load in all player manifest bundles, 
        /// enumeration of the Unity Coroutine
        /// </summary>
        /// <returns></returns>
        IEnumerator Initialize();

        /// <summary>
        /// Load Arena with a given Scene Name 
        /// </summary>
        /// <param name="sceneName">Level to to load in game</param>
        /// <param name="additive">Load in addition to the existing scene in Unity3d</param>
        /// <param name="allowSceneActivation">Load Scene Entirely (true), or prepare the Scene for activation (false)</param>
        /// <param name="onLevelLoaded">Callback when level is done loading and activated</param>
        void LoadArena(string sceneName, bool additive, bool allowSceneActivation, SceneLoadedHandler onLevelLoaded);

        /// <summary>
        /// Load Arena with a given Scene Name 
        /// </summary>
        /// <param name="sceneName">Arena to to load in game</param>
        /// <param name="additive">Load in addition to the existing scene in Unity3d</param>
        /// <param name="allowSceneActivation">Load Scene Entirely (true), or prepare the Scene for activation (false)</param>
        LoadLevelAsyncOperation LoadArena(string sceneName, bool additive, bool allowSceneActivation);

        /// <summary>
        /// Works on a whole bundle by name, while ReleaseAsset works on one named asset.
        /// </summary>
        void UnloadAssetBundle(string assetBundleName);

        /// <summary>
        /// Get Asset from a given cached pathing route and Unity ResourceCache 
        /// </summary>
        /// <param name="assetPath">Path within Unity's resources folder to load an asset</param>
        /// <typeparam name="T">Type of Unity Object i.e. GameObject, Material, TextAsset, Shader</typeparam>
        T GetAsset<T>(string assetPath) where T : UnityEngine.Object;

        /// <summary>
        /// This overload hands the asset to a callback, and the overload below returns an operation
        /// to wait on instead. Both take the bundle name first, then the asset name.
        /// UnityEngine.Object is spelled out because this file imports both System and UnityEngine,
        /// where a bare Object is ambiguous.
        /// </summary>
        void GetAsset<T>(string assetBundleName, string assetName, AssetLoadedHandler<T> onAssetLoaded) where T : UnityEngine.Object;
        /// <summary>
        /// Returns the pending load instead of taking a callback, for callers that wait on it
        /// themselves.
        /// </summary>
        AssetBundleLoadAsyncOperation<T> GetAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object;

        /// <summary>
        /// Fetch assets from all asset bundles at a given time.
        /// </summary>
        /// <param name="onAssetsLoaded">callback when all assets have been loaded</param>
        /// <param name="assets">name of asset bundles, plus name of assets within bundles to load</param>
        /// <typeparam name="T">Type of Unity3d Asset to load</typeparam>
        void GetAssets<T>(AssetsLoadedHandler<T> onAssetsLoaded, params SBM.Tuples.Tuple<string, string>[] assets) where T : UnityEngine.Object;

        /// <summary>
        /// Flag to iterate over assets in list of asset bundles that have been loaded
        /// </summary>
        /// <param name="assetBundleName">asset to lookup</param>
        /// <param name="assetName">asset name to reference</param>
        bool AssetExists(string assetBundleName, string assetName);

        /// <summary>
        /// Call when all assets of a given type needs to be loaded, used on sprite atlases
        /// </summary>
        /// <param name="assetBundleName">asset bundle to laod</param>
        /// <param name="onAssetLoaded">callback to fire when all assets in bundle loaded</param>
        /// <typeparam name="T">asset prefab of given type to load</typeparam>
        void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object;

        /// <summary>
        /// Retrieve a frequently used sprite, from an already-loaded sprite package 
        /// </summary>
        /// <param name="spriteAtlasTag">Sprite tag for the given sprite atlas</param>
        SpriteAtlasLocation GetSpriteAssetLocation(string spriteAtlasTag);

        /// <summary>
        /// Cache Asset with a given name and Unity Cache object
        /// </summary>
        /// <param name="assetName">name to cache asset under</param>
        /// <param name="asset">actual Unity object, i.e. Gameobject or Material</param>
        /// <typeparam name="T">asset type</typeparam>
        void CacheAsset<T>(string assetName, T asset) where T : UnityEngine.Object;

        /// <summary>
        /// Release data from bundle
        /// </summary>
        /// <param name="assetName"></param>
        /// <param name="asset"></param>
        /// <typeparam name="T"></typeparam>
        void ReleaseAsset<T>(string assetName, T asset = null) where T : UnityEngine.Object;
    }
}
