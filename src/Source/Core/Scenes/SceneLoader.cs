/*
 * Drives Unity scene changes as coroutines, one at a time, and reports them through events and
 * telemetry. LoadScene and LoadMenuScene start a routine only when none is running. LoadSceneAsync
 * records the outgoing active scene and swaps scenes either directly or through an additive
 * Transition scene. It optionally runs a fade step that raises SceneLoaded, then raises
 * SceneChanged and reports the elapsed time. A reload signal stops the running routine and
 * restarts at Boot or the Home menu.
 */
using Source.Core.Connectivity;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Debugging;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Source.Core.Scenes
{
    public sealed class SceneLoader : ISceneLoader, IDisposable
    {
        private ISBMLog _logger;
        private ICoroutine _coroutine;
        /// <summary>
        /// Starts as Boot and is overwritten with the active scene's name at the start of each
        /// load; the fade and unload steps read it.
        /// </summary>
        private string _previousSceneName;
        private ApplicationReloadSignal _reloadSignal;
        private RequestActiveMenuSignal _setActiveMenuSignal;
        /// <summary>
        /// Handle to the running load; callers check IsRunning to refuse overlapping loads.
        /// </summary>
        private SBMCoroutine _loadRoutine;
        private StartScreenContext _startScreen;
        private TelemetryService _telemetry;

        public SceneLoader
        (
            ISBMLog logger,
            ICoroutine coroutine,
            StartScreenContext startScreen,
            ApplicationReloadSignal applicationReload,
            RequestActiveMenuSignal setActiveMenuSignal,
            TelemetryService telemetry
        )
        {
            _logger = logger;
            _coroutine = coroutine;
            _reloadSignal = applicationReload;
            _setActiveMenuSignal = setActiveMenuSignal;
            _previousSceneName = SceneNames.Boot;
            _startScreen = startScreen;
            _telemetry = telemetry;

            if (_coroutine == null)
            {
                _logger.LogError("Coroutine reference not found!");
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event += OnApplicationReload;
            }
            
            if (_setActiveMenuSignal == null)
            {
                _logger.LogError("Set active menu signal not found!");
            }

            if (_telemetry == null)
            {
                _logger.LogError("Telemetry not found");
            }
        }

        public bool IsLoading { get; private set; }

        public event SceneLoadedHandler SceneLoaded;
        public event SceneChangedHandler SceneChanged;

        public void Dispose()
        {
            if (_reloadSignal != null)
            {
                _reloadSignal.Event -= OnApplicationReload;
            }

            if (_loadRoutine != null && _loadRoutine.IsRunning) _loadRoutine.Stop();

            _logger = null;
            _coroutine = null;
            _setActiveMenuSignal = null;
            _loadRoutine = null;
            _reloadSignal = null;
        }

        /// <summary>
        /// A request made while a load is running is dropped, not queued.
        /// </summary>
        public void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (_coroutine != null)
            {
                if (_loadRoutine == null || !_loadRoutine.IsRunning)
                    _loadRoutine = _coroutine.SBMStartCoroutine(LoadSceneAsync(sceneName, mode));
            }
        }

        /// <summary>
        /// Public, so a caller can yield on it directly without the one-load-at-a-time guard.
        /// </summary>
        public IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var currentScene = SceneManager.GetActiveScene();

            _previousSceneName = currentScene.name;
            IsLoading = true;
            var start = DateTime.Now;
            _telemetry.StartSceneLoad(_previousSceneName, sceneName);
            
            // A Transition scene is loaded and made active first, so at least one scene stays
            // loaded while the target loads.
            if (mode == LoadSceneMode.Additive)
            {
                // Load Transition so that we don't leave the game with no open scenes
                yield return SceneManager.LoadSceneAsync(SceneNames.Transition, LoadSceneMode.Additive);
               
                // Switch to the transition scene
                var tempScene = SceneManager.GetSceneByName(SceneNames.Transition);
                _ = SceneManager.SetActiveScene(tempScene);

                // Load additive
                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                // Set the loaded scene to the active scene
                currentScene = SceneManager.GetSceneByName(sceneName);
                // MergeScenes moves the Transition scene's objects into the new scene and removes
                // Transition, so it needs no separate unload.
                SceneManager.MergeScenes(tempScene, currentScene);
                SceneManager.SetActiveScene(currentScene);

                // Unload the original scene
                if (_previousSceneName == SceneNames.Menus && sceneName == SceneNames.Gameplay)
                {
                    yield return FadeOut(sceneName);
                }
                // Boot is never unloaded here; any other previous scene is, after the optional
                // fade.
                if (_previousSceneName != SceneNames.Boot)
                {
                    yield return SceneManager.UnloadSceneAsync(_previousSceneName);
                }
            }
            else
            {
                // In single mode the fade runs before the load, because LoadSceneMode.Single
                // replaces the outgoing scene.
                if (_previousSceneName == SceneNames.Gameplay && sceneName == SceneNames.Menus)
                {
                    yield return FadeOut(sceneName);
                }

                // Switch to the new scene
                yield return SceneManager.LoadSceneAsync(sceneName, mode);

                // Set the new scene to the active scene
                currentScene = SceneManager.GetSceneByName(sceneName);
            }

            // Fires once the new scene is in place but before IsLoading clears.
            SceneChanged?.Invoke(_previousSceneName, currentScene.name);

            IsLoading = false;
            // Elapsed milliseconds since the load began, so a 1.25 s load reports 1250.
            _telemetry.CompleteSceneLoad(_previousSceneName, currentScene.name, (int)(DateTime.Now - start).TotalMilliseconds);
            _logger.Log("Switched scenes: Old: {0} New: {1}", _previousSceneName, currentScene.name);
        }

        /// <summary>
        /// Waits four frames, raises SceneLoaded, then holds for the overlay fade time, plus
        /// HomeFadeDelay when leaving Menus, so the switch happens while the fade plays.
        /// </summary>
        private IEnumerator FadeOut(string sceneName)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            SceneLoaded?.Invoke(_previousSceneName, sceneName);

            // Allow time for the screen to fade to black and fade back in

            var delay = Overlay.FadeToTime;
            if (_previousSceneName == SceneNames.Menus)
            {
                delay += Overlay.HomeFadeDelay;
            }
            yield return new WaitForSeconds(delay);
        }

        public void LoadMenuScene(ScreenId menu)
        {
            if (_loadRoutine == null || !_loadRoutine.IsRunning)
                _loadRoutine = _coroutine.SBMStartCoroutine(LoadMenuSceneAsync(menu));
        }

        /// <summary>
        /// The screen set here decides which menu the Menus scene opens on.
        /// </summary>
        public IEnumerator LoadMenuSceneAsync(ScreenId menu)
        {
            // Open the start screen which will immediately load the start menu
            if (_startScreen != null)
            {
                _startScreen.Screen = menu;
            }

            yield return LoadSceneAsync(SceneNames.Menus, LoadSceneMode.Single);
        }

        /// <summary>
        /// Checks only the scenes currently loaded, matching by name.
        /// </summary>
        public bool HasScene(string sceneName)
        {
            var result = false;
            var count = SceneManager.sceneCount;
            for (var index = 0; index < count; index++)
            {
                var scene = SceneManager.GetSceneAt(index);
                if (scene.name == sceneName)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no loaded scene has that name.
        /// </summary>
        public AsyncOperation UnloadScene(string sceneName)
        {
            _logger.Log("Unloading scene: {0}", sceneName);
            AsyncOperation unloadOp = null;
            var count = SceneManager.sceneCount;
            for (var index = 0; index < count; index++)
            {
                var scene = SceneManager.GetSceneAt(index);
                if (scene.name == sceneName)
                {
                    unloadOp = SceneManager.UnloadSceneAsync(sceneName);
                }
            }
            return unloadOp;
        }

        //Event Callbacks
        private void OnApplicationReload(SceneLocation location)
        {
            //Stop any active routine
            if (_loadRoutine != null && _loadRoutine.IsRunning)
            {
                // Stopping first frees the guard in LoadScene and LoadMenuScene, so the reload
                // request below is not dropped.
                _loadRoutine.Stop();
            }

            //Load the scene
            if (location == SceneLocation.Boot)
            {
                LoadScene(SceneNames.Boot);
            }
            else
            {
                // Any location other than Boot returns to the Menus scene on the Home screen.
                LoadMenuScene(ScreenId.Home);
            }
        }
    }
}
