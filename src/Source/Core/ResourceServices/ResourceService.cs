/*
 * Loads and caches Unity assets and arena scenes, either from the Resources folder or through the
 * injected asset bundle service, and answers sprite atlas lookups. The container supplies
 * dependencies through the setter-injected properties. After that, Initialize must run as a
 * coroutine: it subscribes to the reload signal and loads the sprite atlas map from the data
 * bundle. Asset requests check the shared ResourceCache by asset name first. On a miss they start
 * an async operation, and coroutine wrappers wait on it, cache a non-null result and invoke the
 * caller's handler. A reload back to Boot clears the cache.
 */
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.AssetBundleServices;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Tuple = SBM.Tuples.Tuple<string, string>;
using Source.Core.Connectivity;


namespace Source.Core.ResourceServices
{
    /// <summary>
    /// Handles all resource loading and caching systems
    /// </summary>
    public sealed class ResourceService : IResourceService, IDisposable
    {
        /// <summary>
        /// Asset name of the map inside the data bundle, loaded once by Initialize.
        /// </summary>
        private static readonly string SpriteAtlasMapName = "SpriteAtlasMap";
        private IAssetBundleService _assetBundleService;
        private ICoroutine _coroutineService;
        private ISBMLog _logger;
        private ResourceCache _resourceCache;
        /// <summary>
        /// Stays null until Initialize finishes, so GetSpriteAssetLocation returns the default
        /// location before then.
        /// </summary>
        private SpriteAtlasMap _spriteAtlasMap;
        private ApplicationReloadSignal _applicationReloadSignal;

        /// <summary>
        /// Dependencies are not passed here; the container sets them through the [Inject]
        /// properties below, so every member assumes injection has already happened.
        /// </summary>
        public ResourceService()
        {
        }

        [Inject]
        public ISBMLog Logger
        {
            set => _logger = value;
        }

        [Inject]
        public IAssetBundleService AssetBundleService
        {
            set => _assetBundleService = value;
        }

        [Inject]
        public ICoroutine CoroutineService
        {
            set => _coroutineService = value;
        }

        [Inject]
        public ResourceCache ResourceCache
        {
            set => _resourceCache = value;
        }

        [Inject]
        public ApplicationReloadSignal ApplicationReloadSignal
        {
            set => _applicationReloadSignal = value;
        }

        /// <summary>
        /// Missing dependencies are only logged, and the coroutine carries on to the map load.
        /// </summary>
        public IEnumerator Initialize()
        {
            if (_coroutineService == null) _logger.LogError("Coroutine service not injected!");

            if (_assetBundleService == null) _logger.LogError("Asset bundle service not injected!");

            if (_resourceCache == null) _logger.LogError("Resource cache is not available!");

            if (_applicationReloadSignal != null)
            {
                _applicationReloadSignal.Event += OnApplicationReload;
            }
            else
            {
                _logger.LogError("Application reload signal not found!");
            }

            //Load sprite atlas map
            var operation = GetAsset<SpriteAtlasMap>(AssetBundleUtility.GetAssetBundleName(AssetBundleType.data, string.Empty), SpriteAtlasMapName);
            // Yielding the operation suspends the caller until the bundle load completes, so
            // operation.Asset is read only after it is ready.
            yield return operation;
            _spriteAtlasMap = operation.Asset;
        }

        /// <summary>
        /// The resource cache reference is left in place; only the reload subscription and the
        /// other references are released.
        /// </summary>
        public void Dispose()
        {
            if (_applicationReloadSignal != null)
            {
                _applicationReloadSignal.Event -= OnApplicationReload;
            }

            _assetBundleService = null;
            _coroutineService = null;
            _logger = null;
            _spriteAtlasMap = null;
            _applicationReloadSignal = null;
        }

        /// <summary>
        /// Builds the scene operation with the returning overload, runs it on the coroutine
        /// service, and calls onLevelLoaded once it finishes.
        /// </summary>
        public void LoadArena(string sceneName, bool additive, bool allowSceneActivation, SceneLoadedHandler onLevelLoaded)
        {
            if (_coroutineService != null)
            {
                var levelLoadOp = LoadArena(sceneName, additive, allowSceneActivation);
                _coroutineService.StartCoroutine(LoadScene(levelLoadOp, onLevelLoaded));
            }
            else
            {
                _logger.LogError("Unable to load the scene: SceneName: {0} Additive: {1} AllowActivation: {2}",
                    sceneName, additive, allowSceneActivation);
            }
        }

        /// <summary>
        /// The bundle name comes from the arenas bundle type plus the scene name. The result is
        /// null when no asset bundle service was injected, and LoadScene then runs nothing and
        /// never calls the handler.
        /// </summary>
        public LoadLevelAsyncOperation LoadArena(string sceneName, bool additive, bool allowSceneActivation)
        {
            var bundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.arenas, sceneName);
            LoadLevelAsyncOperation operation = null;

            if (_assetBundleService != null)
                operation = _assetBundleService.GetSceneAsync(bundleName, sceneName, additive, allowSceneActivation);
            return operation;
        }

        //Load a single asset located in the Resources folder
        public T GetAsset<T>(string assetPath) where T : UnityEngine.Object
        {
            // Synchronous. A cache hit keyed by the Resources path returns at once. Otherwise
            // Resources.Load runs on this frame, and a found asset is cached under the same path
            // so the next call skips the load; a miss logs and returns null.
            T target = null;

            if (_resourceCache.ContainsAssets(assetPath))
            {
                target = _resourceCache.GetAsset<T>(assetPath);
            }
            else
            {
                target = Resources.Load<T>(assetPath);

                if (target != null)
                {
                    _resourceCache.CacheAsset(assetPath, target);
                }
                else
                {
                    _logger.LogError("Unable to find resource at Path: {0}", assetPath);
                }
            }

            return target;
        }

        /// <summary>
        /// Both names must be non-empty and a coroutine service present, otherwise only an error is
        /// logged and the handler is never called. A non-null cache hit invokes the handler
        /// synchronously, before this method returns.
        /// </summary>
        public void GetAsset<T>(string assetBundleName, string assetName, AssetLoadedHandler<T> onAssetLoaded)
            where T : UnityEngine.Object
        {
            if (_coroutineService != null && !string.IsNullOrEmpty(assetBundleName) && !string.IsNullOrEmpty(assetName))
            {
                //Check the cache!
                T asset = null;

                // The cache is keyed by asset name only, so the same name in two bundles shares
                // one entry.
                if (_resourceCache.ContainsAssets(assetName))
                {
                    asset = _resourceCache.GetAsset<T>(assetName);

                    if (asset == null)
                    {
                        _logger.LogError("Unable to get asset for Type: {0} for AssetName: {1} in AssetBundle: {2}",
                            typeof(T), assetName, assetBundleName);
                    }

                    onAssetLoaded?.Invoke(asset);
                }

                //Didn't get the asset from the cache, load it!
                if (asset == null)
                {
                    // The returned operation is handed to LoadAsset, which waits on it, caches the
                    // result and calls the handler.
                    var operation = GetAsset<T>(assetBundleName, assetName);
                    _coroutineService.StartCoroutine(LoadAsset(assetName, operation, onAssetLoaded));
                }
            }
            else
            {
                _logger.LogError("Unable to load bundle! AssetBundle: {0} AssetName: {1}" ,assetBundleName, assetName);
            }
        }

        //Load a single asset located in a Asset Bundle
        public AssetBundleLoadAsyncOperation<T> GetAsset<T>(string assetBundleName, string assetName)
            where T : UnityEngine.Object
        {
            // Returns an operation for callers to yield on, or null when neither a cache hit nor a
            // service request was possible.
            AssetBundleLoadAsyncOperation<T> operation = null;
            // Only the file-name part of the bundle path is used, e.g. "bundles/arenas/desert"
            // becomes "desert"; the error log below reports that stripped name.
            assetBundleName = GetAssetBundleName(assetBundleName);
            
            T target = null;

            if (_resourceCache.ContainsAssets(assetName))
            {
                target = _resourceCache.GetAsset<T>(assetName);
                // Wrapping the cached asset in an operation lets callers yield on it the same way
                // as on a bundle load.
                operation = new CachedAssetLoadedOperation<T>(target);
            }

            // A cache entry that comes back null for T falls through to a fresh bundle request,
            // which replaces the cached operation.
            if (target == null)
            {
                // The coroutine service is required here even though only the bundle service is
                // called.
                if (_assetBundleService != null && _coroutineService != null && !string.IsNullOrEmpty(assetBundleName) && !string.IsNullOrEmpty(assetName))
                {
                    operation = _assetBundleService.GetAssetAsync<T>(assetBundleName, assetName);
                }
                else
                {
                    _logger.LogError("Unable to load bundle! AssetBundle: {0} AssetName: {1}", assetBundleName, assetName);
                }
            }

            return operation;
        }

        public void UnloadAssetBundle(string assetBundle)
        {
          if (_assetBundleService != null)
            _assetBundleService.UnloadAssetBundle(assetBundle);
        }
        
        /// <summary>
        /// Runs the operation to completion, then caches and delivers the asset under assetName. A
        /// null operation or handler skips everything, and a null result is only logged, so the
        /// handler is not called.
        /// </summary>
        private IEnumerator LoadAsset<T>(string assetName, AssetBundleLoadAsyncOperation<T> operation, AssetLoadedHandler<T> onAssetLoaded,
            string caller = "")
            where T : UnityEngine.Object
        {
            if (operation != null && onAssetLoaded != null)
            {
                yield return (operation);
                var asset = operation.Asset;
                if (asset != null)
                {
                    _resourceCache.CacheAsset(assetName, asset);
                    onAssetLoaded?.Invoke(asset);
                }
                else
                {
                    _logger.LogError("Loading asset is null! AassetName: {0} Type: {1}", assetName, typeof(T));
                }
            }
        }

        /// <summary>
        /// The handler is called only when both the operation and the handler are non-null, and
        /// only after the operation's own coroutine has finished.
        /// </summary>
        private IEnumerator LoadScene(AssetBundleAsyncOperation operation, SceneLoadedHandler onLevelLoaded)
        {
            if (operation != null && onLevelLoaded != null)
            {
                yield return _coroutineService.StartCoroutine(operation);
                onLevelLoaded?.Invoke();
            }
        }

         /// <summary>
         /// Loads each (bundle name, asset name) pair in turn, yielding on one before starting the
         /// next. The result array lines up with the input index by index, and a null pair or
         /// operation leaves null there; three pairs with a null second pair give [a, null, c].
         /// Bundle names are passed as given, without GetAsset's file-name stripping.
         /// </summary>
         private IEnumerator LoadAssets<T>(Tuple[] assets, AssetsLoadedHandler<T> onAssetLoaded) where T : UnityEngine.Object
	        {
            if (assets != null && onAssetLoaded != null && _assetBundleService != null)
            {
                //Create our collection of loaded assets
                var loadedAssets = new T[assets.Length];

                //Loop over all of the assets
                //Since each iteration is an async operation, we have to 
                //yield every iteration of the loop.
                for (int i = 0; i < assets.Length; i++)
                {
                    //Any asset beign null will result in a null array element being returned
                    if (assets[i] != null)
                    {
                        //Setup the async operation
                        var assetBundleName = assets[i].First;
                        var assetName = assets[i].Second;
                        var operation = _assetBundleService.GetAssetAsync<T>(assetBundleName, assetName);
                        yield return operation;

                        //Load up our array
                        if (operation != null)
                        {
                            loadedAssets[i] = operation.Asset;
                        }
                    }
                }

                //Invoke the callback
                onAssetLoaded.Invoke(loadedAssets);
            }          
        }

        /// <summary>
        /// Without a coroutine service the request is dropped and the handler never runs.
        /// </summary>
        public void GetAssets<T>(AssetsLoadedHandler<T> onAssetsLoaded, params Tuple[] assets) where T : UnityEngine.Object
        {
            if (_coroutineService != null)
                _coroutineService.StartCoroutine(LoadAssets(assets, onAssetsLoaded));
        }
        
        /// <summary>
        /// Returns false both when no asset bundle service is present and when the bundle lacks the
        /// asset.
        /// </summary>
        public bool AssetExists(string assetBundleName, string assetName)
        {
            bool found = false;

            if (_assetBundleService != null)
                found = _assetBundleService.AssetBundleContains(assetBundleName, assetName);

            return found;
        }

        public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object
        {
            if (_assetBundleService != null)
            {
                _assetBundleService.GetAllAssets(assetBundleName, onAssetLoaded);
            }
        }

        /// <summary>
        /// Searches the atlas list in order and returns the first location whose tag is equal to
        /// the one given. With no map or no match it returns the default struct, whose name and tag
        /// are both null.
        /// </summary>
        public SpriteAtlasLocation GetSpriteAssetLocation(string spriteAtlasTag)
        {
            SpriteAtlasLocation result = default;
            if (_spriteAtlasMap != null)
            {
                var atlases = _spriteAtlasMap.Atlases;
                var count = atlases.Count;
                for (var index = 0; index < count; index++)
                {
                    var location = atlases[index];
                    if (location.SpriteAtlasTag == spriteAtlasTag)
                    {
                        result = location;
                        break;
                    }
                }
            }

            return result;
        }

        public void CacheAsset<T>(string assetName, T asset) where T : UnityEngine.Object
        {
            _resourceCache.CacheAsset(assetName, asset);
        }

        /// <summary>
        /// Strips any directory part, so "a/b/c" gives "c"; a name with no separator comes back
        /// unchanged.
        /// </summary>
        private string GetAssetBundleName(string assetbundleLocation)
        {
            //Get file name
            var result = string.Empty;
	        result = Path.GetFileName(assetbundleLocation);
            return result;
        }

        /// <summary>
        /// The cache entry is removed in every case; whether the object is then destroyed depends
        /// on its type.
        /// </summary>
        public void ReleaseAsset<T>(string assetName, T asset) where T : UnityEngine.Object
        {           
            _resourceCache.ReleaseAsset(assetName);

            //Don't need to release any resources loaded in our code
            if (asset != null)
            {
                //Don't need to release these because they are loaded directly into the Editor
                if (asset is Material || asset is ScriptableObject || asset is Sprite)
                    return;

                //Destroy the game object, if need be.
                var comp = asset as Component;
                // A component takes its whole GameObject with it rather than just itself; any
                // other Unity object is passed to Destroy directly.
                if (comp != null)
                    GameObject.Destroy(comp.gameObject);
                else
                    GameObject.Destroy(asset);
            }
        }

        /// <summary>
        /// Only a reload back to the Boot scene clears cached assets; reloads to other locations
        /// keep them.
        /// </summary>
        private void OnApplicationReload(SceneLocation sceneLocation)
        {
            if (sceneLocation == SceneLocation.Boot)
            {
                _resourceCache.ClearCache();
            }
        }
    }
}
