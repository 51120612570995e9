/*
 * Keeps a list of the scene's Prop components and, in every late tick, hands each one the scene
 * camera so it can refresh its projection matrix. The list is rebuilt from the whole scene
 * whenever an arena finishes loading or the scene changes. Dispose drops both subscriptions and
 * empties the list.
 */
using SBM;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Scenes;
using Source.Game.Cameras;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Graphics
{
    public class PropRenderer : ILateTickable, IDisposable
    {
        private ISceneCameras _sceneCameras;
        private ISBMLog _logger;
        private List<Prop> _props;
        private ArenaLoadedSignal _arenaLoadedSignal;
        private ISceneLoader _sceneLoader;

        /// <summary>
        /// A missing dependency is logged, not thrown, so construction still succeeds; only the
        /// subscriptions whose source was injected are made.
        /// </summary>
        public PropRenderer(ISceneCameras sceneCameras, ISBMLog logger, ISceneLoader sceneLoader,
            ArenaLoadedSignal arenaLoadedSignal)
        {
            _logger = logger;
            _sceneCameras = sceneCameras;
            _arenaLoadedSignal = arenaLoadedSignal;
            _sceneLoader = sceneLoader;

            if (_sceneCameras == null)
            {
                _logger.LogError("_sceneCameras failed to be injected into PropRenderer");
            }

            if (_arenaLoadedSignal != null)
            {
                _arenaLoadedSignal.Register(OnArenaLoaded);
            }
            else
            {
                _logger.LogError("_arenaLoadedSignal failed to be injected");
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError("_sceneLoader failed to be injected");
            }

            // The list exists only once the constructor finishes, after both subscriptions are in
            // place.
            _props = new List<Prop>();
        }

        public void Dispose()
        {
            if (_arenaLoadedSignal != null)
            {
                _arenaLoadedSignal.UnRegister(OnArenaLoaded);
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            ClearProps();
            _sceneCameras = null;
            _sceneLoader = null;
            _arenaLoadedSignal = null;
        }

        /// <summary>
        /// Does nothing until one of the two events has filled the list.
        /// </summary>
        public void LateTick()
        {
            if (_props != null)
            {
                for (int i = 0; i < _props.Count; i++)
                {
                    Prop prop = _props[i];
                    prop.RenderProp(_sceneCameras.SceneCamera);
                }
            }
        }

        private void OnArenaLoaded ()
        {
            InitProps();
        }

        private void OnSceneChanged(string previousScene, string currentScene)
        {
            InitProps();
        }

        private void ClearProps()
        {
            if (_props != null && _props.Count > 0)
            {
                for (int i = 0; i < _props.Count; i++)
                {
                    _props[i] = null;
                }
            }

            // Runs even when the guard above skips the loop, so the list is always emptied.
            _props.Clear();
        }

        /// <summary>
        /// Clearing first stops a second event from adding every prop twice. FindObjectsOfType
        /// skips inactive objects, so props that are inactive during the scan are missed until the
        /// next rebuild.
        /// </summary>
        private void InitProps()
        {
            ClearProps();
            Prop[] props = UnityEngine.Object.FindObjectsOfType<Prop>();
            for (int i = 0; i < props.Length; i++)
            {
                _props.Add(props[i]);
            }
        }
    }
}
