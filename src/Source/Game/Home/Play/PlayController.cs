using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Core.AssetBundleServices;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI;
using System.Collections;
using UnityEngine;

namespace Source.Game.Home.Play
{
    /// <summary>
    /// Initialize starts the coroutine that loads the playlist buttons. Dispose stops it if it is
    /// still running.
    /// </summary>
    public sealed class PlayController : IPlayController
    {
        /// <summary>
        /// Format for loading playlist images from asset bundle
        /// </summary>
        private static readonly string PlayImageFormat = "Play{0}";

        /// <summary>
        /// Name of play asset bundle
        /// </summary>
        private static readonly string PlayAssetBundleName = "play";

        /// <summary>
        /// Reference to the logging system
        /// </summary>
        private ISBMLog _logger;

        /// <summary>
        /// Reference to the playlist button factory
        /// </summary>
        private IFactory<PlaylistButton> _playlistButtonFactory;

        /// <summary>
        /// Reference to the view
        /// </summary>
        private IPlayView _view;

        /// <summary>
        /// Reference to the coroutine service singleton
        /// </summary>
        private ICoroutine _coroutineService;

        /// <summary>
        /// Scene loading servicea reference
        /// </summary>
        private ISceneLoader _sceneLoader;

        /// <summary>
        /// Resource service reference
        /// </summary>
        private IResourceService _resourceService;

        /// <summary>
        /// Data service reference
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// Reference to the load playlist coroutine
        /// </summary>
        private SBMCoroutine _loadPlaylistRoutine;

        /// <summary>
        /// SBMLog reference
        /// </summary>
        [Inject]
        public ISBMLog Logger
        {
            get
            {
                return _logger;
            }

            set
            {
                _logger = value;
            }
        }

        /// <summary>
        /// Reference to the neon service singleton
        /// </summary>
        [Inject]
        private INeonService NeonService { get; set; }


        /// <summary>
        /// Reference to the playlist button factory
        /// </summary>
        [Inject]
        public IFactory<PlaylistButton> PlaylistButtonFactory
        {
            get
            {
                return _playlistButtonFactory;
            }

            set
            {
                _playlistButtonFactory = value;
            }
        }

        /// <summary>
        /// Reference to the view
        /// </summary>
        [Inject]
        public IPlayView View
        {
            get
            {
                return _view;
            }

            set
            {
                _view = value;
            }
        }

        /// <summary>
        /// Reference to the scene loading service
        /// </summary>
        [Inject]
        public ISceneLoader SceneLoader
        {
            get
            {
                return _sceneLoader;
            }

            set
            {
                _sceneLoader = value;
            }
        }

        /// <summary>
        /// Reference to the resource service
        /// </summary>
        [Inject]
        public IResourceService ResourceService
        {
            get
            {
                return _resourceService;
            }

            set
            {
                _resourceService = value;
            }
        }

        /// <summary>
        /// Reference to the coroutine service singleton
        /// </summary>
        [Inject]
        public ICoroutine CoroutineService
        {
            get
            {
                return _coroutineService;
            }

            set
            {
                _coroutineService = value;
            }
        }

        /// <summary>
        /// Reference to the Data service singleton
        /// </summary>
        [Inject]
        public IDataService DataService
        {
            get
            {
                return _dataService;
            }

            set
            {
                _dataService = value;
            }
        }

        /// <summary>
        /// initializer this instance
        /// </summary>
        public void Initialize()
        {
            if (_view != null)
            {
                _view.PlaylistSelected += OnPlaylistSelected;
            }
            else
            {
                _logger.LogError("Playlist view reference not injected!");
            }

            if (_playlistButtonFactory == null)
            {
                _logger.LogError("Playlist button factory not injected!");
            }

            if (_sceneLoader == null)
            {
                _logger.LogError("Scene loader reference not injected!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("resource service not injected!");
            }

            if (_coroutineService != null)
            {
                // Started only when the coroutine service exists. If another service is missing,
                // LoadPlaylistButtons does nothing rather than throw.
                _loadPlaylistRoutine = _coroutineService.SBMStartCoroutine(LoadPlaylistButtons());
            }
            else
            {
                _logger.LogError("Coroutine service not injected!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not injected!");
            }

        }

        /// <summary>
        /// Dispose of this instance
        /// </summary>
        public void Dispose()
        {
            if (_view != null)
            {
                // Unsubscribe before the references are cleared below, because OnPlaylistSelected
                // needs NeonService.
                _view.PlaylistSelected -= OnPlaylistSelected;
            }

            if (_loadPlaylistRoutine != null &&
                _loadPlaylistRoutine.IsRunning)
            {
                // Stopped only while running, so a routine that has already finished is left
                // alone.
                _loadPlaylistRoutine.Stop();
            }

            _logger = null;
            _playlistButtonFactory = null;
            _view = null;
            _coroutineService = null;
            _sceneLoader = null;
            _resourceService = null;
            _dataService = null;
            NeonService = null;
        }

        /// <summary>
        /// Loads the playlist buttons via playlist data
        /// </summary>
        private IEnumerator LoadPlaylistButtons()
        {
            // All three services are required. If any is missing, no buttons are made and no error
            // is logged.
            if (_dataService != null &&
                _playlistButtonFactory != null &&
                _resourceService != null)
            {
                var playlists = _dataService.Playlists;

                if (playlists != null && playlists.Count > 0)
                {
                    for (int i = 0; i < playlists.Count; ++i)
                    {
                        var playlist = playlists[i];

                        // Null and hidden playlists get no button.
                        if (playlist != null && playlist.IsVisible)
                        {
                            // create the button
                            var button = _playlistButtonFactory.Spawn();
                            // ReferenceEquals tests for a true null reference only, not any
                            // overloaded == on the button type.
                            if (!ReferenceEquals(button, null))
                            {
                                // load the image
                                var assetName = string.Format(PlayImageFormat, playlist.Key);
                                var asssetbundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.illustrations, PlayAssetBundleName);
                                var operation = _resourceService.GetAsset<Sprite>(asssetbundleName, assetName);

                                // Waits for each image before moving on, so buttons are configured
                                // and added one at a time in playlist order.
                                yield return operation;

                                // If the operation is null, the spawned button is neither
                                // configured nor added to the view.
                                if (operation != null)
                                {
                                    // The "as" cast gives null when the loaded asset is not a
                                    // Sprite, and the button is then configured with a null image.
                                    button.Configure(playlist, operation.Asset as Sprite);

                                    if (_view != null)
                                    {
                                        // add to layout
                                        _view.AddPlaylist(button);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    _logger.LogError("Unable to generate playlist to play!");
                }
            }
        }

        /// <summary>
        /// Callback for when a playlist is selected from the view
        /// </summary>
        /// <param name="playlist">Playlist that was selected</param>
        private void OnPlaylistSelected(Playlist playlist)
        {
            // The second argument is passed as null. The playlist ID selects the match.
            NeonService.QuickMatchConnect(playlist.ID, null);
        }
    }
}
