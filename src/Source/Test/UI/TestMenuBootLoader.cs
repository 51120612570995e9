/*
 * Boots the menu test scene. Initialize points the start context at Home and hands the
 * inspector-chosen screen to TestMenuSystem, then loads audio and connects to the API. The
 * connection callback starts a coroutine that initializes asset bundles, then resources, then
 * visual data. Tick polls every frame until visual data has loaded, the API has connected and the
 * services have loaded, and then navigates once.
 */
using Source.Core.ResourceServices;
using Source.Core.AssetBundleServices;
using Source.Core.Audio;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Game.Data;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using System.Collections;
using UnityEngine;
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Game.UI.OmniMenu;
using Source.Core.Util;

namespace Source.Test.UI
{
    public sealed class TestMenuBootLoader : SBMBehaviour, IInitialize, ITickable
    {
        [SerializeField]
        private bool _showOmniMenu;

        [SerializeField]
        private ScreenId _startScreen;

        private StartScreenContext _startScreenContext;

        private IAudioService _audioService;

        private RequestActiveMenuSignal _requestActiveMenuSignal;

        private IAPIService _apiService;

        private IVisualDataService _visualDataService;

        private IResourceService _resourceService;

        private NavSelectedSignal _navSelectedSignal;

        private TestMenuSystem _testMenuSystem;

        private IAssetBundleService _assetBundleService;

        [Inject]
        private IAudioService AudioService
        {
            set { _audioService = value; }
        }

        [Inject]
        private StartScreenContext StartScreenContext
        {
            set { _startScreenContext = value; }
        }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal
        {
            set { _requestActiveMenuSignal = value; }
        }

        [Inject]
        private IAPIService ApiService
        {
            set { _apiService = value; }
        }

        [Inject]
        private IVisualDataService VisualDataService
        {
            set { _visualDataService = value; }
        }

        [Inject]
        private IResourceService ResourceService
        {
            set { _resourceService = value; }
        }

        [Inject]
        public NavSelectedSignal NavSelectedSignal
        {
            set { _navSelectedSignal = value; }
        }

        [Inject]
        private TestMenuSystem TestMenuSystem
        {
            set { _testMenuSystem = value; }
        }

        [Inject]
        private IAssetBundleService AssetBundleService
        {
            set{ _assetBundleService = value; }
        }

        private bool _visualDataLoaded;

        private bool _apiConnected;

        private bool _navigated;

        private bool _servicesLoaded;

        /// <summary>
        /// Requires the audio and API services to be injected; the start context and the menu
        /// system are null-checked instead.
        /// </summary>
        public void Initialize()
        {
            if(_startScreenContext != null)
            {
                // The start context always gets Home, while the menu system receives the
                // _startScreen chosen in the inspector.
                _startScreenContext.Screen = ScreenId.Home;
            }

            if(_testMenuSystem != null)
            {
                _testMenuSystem.SetInitialScreen(_startScreen);
            }

            _audioService.LoadAudioData();
            _apiService.Connect(OnConnected);
        }

        /// <summary>
        /// Asset bundles come first because they need the CDN location from the connected API
        /// service. _servicesLoaded is set right after LoadVisualData is called, so Tick checks the
        /// visual data's own Loaded flag separately.
        /// </summary>
        private IEnumerator LoadPostServices()
        {
            yield return _assetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), _apiService.GetCDNLocation());
            yield return _resourceService.Initialize();
            _visualDataService.LoadVisualData();
            _servicesLoaded = true;
        }

        public void Tick()
        {
            // Latched so that Loaded only has to be seen true once.
            if(!_visualDataLoaded && _visualDataService.Loaded)
            {
                _visualDataLoaded = true;
            }

            if(!_navigated && _visualDataLoaded && _apiConnected && _servicesLoaded)
            {
                // Set before firing so that navigation happens at most once, even if later ticks
                // meet the same conditions.
                _navigated = true;
                if(_navSelectedSignal != null && _showOmniMenu)
                {
                    _navSelectedSignal.Fire(OmniNav.GuidedPlay);
                }

                if(_requestActiveMenuSignal != null)
                {
                    // TestMenuSystem is registered on this signal and resolves _startScreen into a
                    // MenuView.
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, _startScreen);
                }
            }
        }

        /// <summary>
        /// Loading continues even on a failed connection, but _apiConnected then stays false, so
        /// Tick never navigates.
        /// </summary>
        private void OnConnected(Response response)
        {
            if(response.Success)
            {
                _apiConnected = true;
            }

            StartCoroutine(LoadPostServices());
        }
    }
}
