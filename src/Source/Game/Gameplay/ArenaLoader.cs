/*
 * Keeps one arena scene loaded, driven by two events. When the map-changed signal fires, it looks
 * up the map, unloads the previous arena and asks the resource service to load the new one, then
 * fires ArenaLoadedSignal when loading finishes. When the scene changes away from Gameplay, it
 * unloads the current arena. _lastLoadedMapID is the state shared across all handlers. The
 * constructor only logs missing dependencies, but the handlers use them without null checks, so
 * every dependency must be present before any event arrives.
 */
using Source.Core.ZalbenexClientService;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using System;
using System.Collections;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.Gameplay
{
    /// <summary>
    /// The ArenaLoader listens on the MapChangedSignal for a mapID change and loads the arena based on it.
    /// It also unloads the previous scene.
    /// </summary>
    public sealed class ArenaLoader : IDisposable
    {
        /// <summary>
        /// Marks "no arena loaded". UnloadArena sets it after each unload.
        /// </summary>
        private const int InvalidMapID = -1;
        
        private ISBMLog                 _logger;
        private IResourceService        _resourceService;
        private ISceneLoader            _sceneLoader;
        private ArenaLoadedSignal       _arenaLoadedSignal;
        private MapChangedSignal        _mapChangedSignal;
        private IDataService            _dataService;
        /// <summary>
        /// Starts at the int default 0, not InvalidMapID, until the first load or unload assigns
        /// it.
        /// </summary>
        private int                     _lastLoadedMapID;

        /// <summary>
        /// This class is not a MonoBehaviour, so it starts coroutines through this injected
        /// service.
        /// </summary>
        private ICoroutine              _coroutine;
        
        public int LastLoadedMapID => _lastLoadedMapID;

        public ArenaLoader(ISBMLog logger, IResourceService resourceService, ISceneLoader sceneLoader, ArenaLoadedSignal arenaLoadedSignal, MapChangedSignal mapChangedSignal, IDataService dataService, ICoroutine coroutine)
        {
            _logger              = logger;
            _resourceService     = resourceService;
            _sceneLoader         = sceneLoader;
            _arenaLoadedSignal   = arenaLoadedSignal;
            _mapChangedSignal    = mapChangedSignal;
            _dataService         = dataService;
            _coroutine           = coroutine;
            
            if (_resourceService == null)
            {
                _logger.LogError("Resource service not found!");
            }

            if (_sceneLoader != null)
            {
                // Each subscription made here is removed in Dispose, which keeps a disposed loader
                // from reacting to later events.
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError("Scene loader not found!");
            }
            
            if (_arenaLoadedSignal == null)
            {
                _logger.LogError("Arena loaded signal not found!");
            }
        
            if (_mapChangedSignal != null)
            {
                _mapChangedSignal.Event += OnMapChanged;
            }
            else
            {
                _logger.LogError("Map changed signal not found!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not found!");
            }

            if (_coroutine == null)
            {
                _logger.LogError("Coroutine service is not found!");
            }
        }
        
        public void Dispose()
        {
            if (_mapChangedSignal != null)
            {
                // Unsubscribing comes before the fields are nulled, so no handler can run against
                // cleared dependencies.
                _mapChangedSignal.Event -= OnMapChanged;
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }
            
            _logger             = null;
            _resourceService    = null;
            _arenaLoadedSignal  = null;
            _mapChangedSignal   = null;
            _dataService        = null;
            _sceneLoader        = null;
            _coroutine          = null;
        }

        /// <summary>
        /// Used for VerifyMap e2e test - do not use outside the test
        /// </summary>
        internal void VerifyMap(int mapID)
        {
            // Runs the same path as a real map-changed event, including the unload of the current
            // arena.
            OnMapChanged(mapID);
        }

        /// <summary>
        /// Load the arena based on what the new map ID is.
        /// Raises an arena loaded signal when the loading is complete
        /// </summary>
        private void OnMapChanged(int mapID)
        {
            // An id with no map data does nothing, and the current arena stays loaded.
            Map mapData = _dataService.GetMap(mapID);
            if (mapData != null)
            {
                // For example, with map 3 loaded and a change to 5, UnloadArena(3) runs and resets
                // the id to -1. Then, if map 5's scene is absent, the id becomes 5 and loading
                // starts. A repeat change to 3 skips the unload, and HasScene stops a second load.
                if (_lastLoadedMapID != mapID)
                {
                    UnloadArena(_lastLoadedMapID);
                }
                
                //If we didn't already load this map (failsafe)
                if (!_sceneLoader.HasScene(mapData.Asset))
                {
                    // The id is set before the load finishes. If the scene was already present,
                    // the id stays at the value UnloadArena reset it to.
                    _lastLoadedMapID = mapID;
                    _resourceService.LoadArena(mapData.Asset, true, true, OnArenaLoaded);
                }
            }
        }

        /// <summary>
        /// Fire our event indicating that the arena has been loaded
        /// </summary>
        private void OnArenaLoaded()
        {
            // Listeners learn that the arena is ready only through this signal, which fires from
            // the load callback.
            _arenaLoadedSignal.Fire();
        }

        /// <summary>
        /// Wait for the arena scene to finish unloading
        /// </summary>
        private IEnumerator ReleaseArena(AsyncOperation unloadMap)
        {
            // Only waits for the scene unload to finish. Nothing runs after the wait.
            yield return unloadMap;
        }

        /// <summary>
        /// Unloads hosted map
        /// </summary>
        private void UnloadArena(int mapID)
        {
            Map mapData = _dataService.GetMap(mapID);

            if (mapData != null)
            {
                // The bundle name is built from the arena bundle type and the map's asset name,
                // the same asset name used for the scene.
                string assetBundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.arenas, mapData.Asset);
                _coroutine.StartCoroutine(ReleaseArena(_sceneLoader.UnloadScene(mapData.Asset)));
                // The bundle unload is requested right after the scene unload starts, without
                // waiting for the coroutine to finish.
                _resourceService.UnloadAssetBundle(assetBundleName);
            }

            // Reset happens even when the map lookup fails, so a failed lookup still clears the
            // loaded id.
            _lastLoadedMapID = InvalidMapID;
        }

        /// <summary>
        /// If oldScene == "Gameplay", unload existing map
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            // Only leaving the Gameplay scene triggers an unload. Other scene changes leave the
            // arena alone.
            if (oldScene == SceneNames.Gameplay)
            {
                Map mapData = _dataService.GetMap(_lastLoadedMapID);
                if (mapData != null)
                {
                    // The map is looked up by the stored id and then again inside UnloadArena, so
                    // unloading happens only when the stored id resolves to map data.
                    UnloadArena(mapData.ID);
                }
            }
        }
    }
}
