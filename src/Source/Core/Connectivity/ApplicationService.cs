/*
 * Watches the application lifecycle and connectivity, turning failures into message boxes or
 * reload requests. Initialize subscribes to the disconnect and connection-failed signals, scene
 * changes and the reachability verifier, logging each missing dependency, and OnDestroy
 * unsubscribes them. Resuming after a pause either disconnects the service or fires
 * ApplicationReloadSignal, depending on how long the pause lasted. The _timeOut flag is set
 * whenever a reload is fired and silences the disconnect dialogs until a scene change to Boot or
 * Menus clears it. Tick lets the injected CallbackDispatcher run once per tick.
 */
using System;
using System.Collections;
using Neon.Core.Client;
using SBM;
using SBM.DependencyInjection;
using SBM.Dispatching;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Game.UI;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using Application = UnityEngine.Application;

namespace Source.Core.Connectivity
{
    public sealed class ApplicationService : SBMBehaviour, IInitialize, ITickable
    {
        [Inject]
        private UserSettingsData UserSettingsData { get; set; }

        private DisconnectedSignal _disconnectedSignal;

        private IMessageBox _messageBox;

        private ISceneLoader _sceneLoader;

        private ApplicationReloadSignal _applicationReloadSignal;

        private ApplicationPausedSignal _applicationPausedSignal;

        private CallbackDispatcher _dispatcher;

        [Inject]
        private MouseCursor MouseCursor { get; set; }

        [SerializeField]
        private InternetReachabilityVerifier _verifier;

        /// <summary>
        /// Compared against the pause length in minutes, not seconds.
        /// </summary>
        [SerializeField]
        private float _appTimeOut = 5f;

        /// <summary>
        /// Compared against the pause length in seconds; a pause shorter than this does nothing on
        /// resume.
        /// </summary>
        [SerializeField]
        private float _disconnectTimeOut = 10;

        private DateTime _timePause;
        /// <summary>
        /// Set to true once a reload is fired; while it is true, the server-disconnected and
        /// connection-failed handlers show nothing.
        /// </summary>
        private bool _timeOut;
        private INeonService _neonService;
        private ConnectionFailedSignal _connectionFailedSignal;
        private IAudioService _audioService;

        [SerializeField]
        private AudioEvent _welcomeVO;

        private uint _currentMouseSensitivity;

        [Inject]
        public DisconnectedSignal DisconnectedSignal
        {
            get { return _disconnectedSignal; }
            set { _disconnectedSignal = value; }
        }

        [Inject]
        public IMessageBox MessageBox
        {
            get { return _messageBox; }
            set { _messageBox = value; }
        }

        [Inject]
        public ISceneLoader SceneLoader
        {
            get { return _sceneLoader; }
            set { _sceneLoader = value; }
        }

        [Inject]
        public ApplicationReloadSignal ApplicationReloadSignal
        {
            get { return _applicationReloadSignal; }
            set { _applicationReloadSignal = value; }
        }

        [Inject]
        public ApplicationPausedSignal ApplicationPausedSignal
        {
            get { return _applicationPausedSignal; }
            set { _applicationPausedSignal = value; }
        }

        [Inject]
        public ConnectionFailedSignal ConnectionFailedSignal
        {
            set { _connectionFailedSignal = value; }
        }

        [Inject]
        public CallbackDispatcher CallbackDispatcher
        {
            set { _dispatcher = value; }
        }

        [Inject]
        public INeonService NeonService
        {
            set { _neonService = value; }
        }

        [Inject]
        public IAudioService AudioService
        {
            set { _audioService = value; }
        }

        public void Initialize()
        {
            // Seeds the pause timestamp so that a resume arriving before any pause is measured
            // from initialization.
            _timePause = DateTime.UtcNow;

            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.Event += OnServerDisconnected;
            }
            else
            {
                LogError("Disconnected signal not found!");
            }

            if (_messageBox == null)
            {
                LogError("Message box not found!");
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                LogError("Scene loader not found!");
            }

            if (_applicationReloadSignal == null)
            {
                LogError("Application reload not found!");
            }

            if (_applicationPausedSignal == null)
            {
                LogError("Application pause not found!");
            }

            if (_verifier != null)
            {
                _verifier.statusChangedDelegate += OnStatusChanged;
            }
            else
            {
                LogError("Verifier reference not set! GameObject: {0}", name);
            }

            if (_neonService == null)
            {
                LogError("Neon service not found!");
            }

            if (_connectionFailedSignal != null)
            {
                _connectionFailedSignal.Event += OnConnectionFailed;
            }
            else
            {
                LogError("Connection failed signal not found! GameObject: {0}", name);
            }

            if (_audioService == null)
            {
                LogError("Audio service not injected!");
            }
        }

        public void Tick()
        {
            // Dereferenced without a null check, so a CallbackDispatcher must be injected before
            // ticking starts.
            _dispatcher.Update();
        }

        private void OnApplicationQuit()
        {
        }

        private void OnApplicationPause(bool pause)
        {
            if (_applicationPausedSignal != null)
            {
                // Listeners hear about both pause and resume before the timing logic below runs.
                _applicationPausedSignal.Fire(pause);
            }

            if (pause)
            {
                _timePause = DateTime.UtcNow;
            }
            else
            {
                // With the defaults: a 30 s pause passes 10 seconds and stays under 5 minutes, so
                // the service is disconnected; a 6 minute pause reloads to Boot; a 4 s pause
                // changes nothing.
                var currentPauseTime =  DateTime.UtcNow - _timePause;

                if (currentPauseTime.TotalSeconds >= _disconnectTimeOut && currentPauseTime.TotalMinutes < _appTimeOut)
                {
                    // Clearing the flag here keeps OnServerDisconnected from being silenced after
                    // this disconnect.
                    _timeOut = false;
                    _neonService.Disconnect();
                }
                else if (currentPauseTime.TotalMinutes >= _appTimeOut)
                {
                    OnReloadApplication(SceneLocation.Boot);
                }
            }
        }

        private void OnApplicationFocus(bool focus)
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.Event -= OnServerDisconnected;
            }

            if (_verifier != null)
            {
                _verifier.statusChangedDelegate -= OnStatusChanged;
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (_connectionFailedSignal != null)
            {
                _connectionFailedSignal.Event -= OnConnectionFailed;
            }

            // References are cleared only after every subscription above has been removed.
            _disconnectedSignal = null;
            _messageBox = null;
            _sceneLoader = null;
            _applicationReloadSignal = null;
            _applicationPausedSignal = null;
            _dispatcher = null;
            _neonService = null;
        }

        private IEnumerator CheckInternet()
        {
            // Waits for the verifier to settle, then passes only a non-verified result to the same
            // handler that scene changes use.
            yield return StartCoroutine(_verifier.waitForNetVerifiedStatus());

            if (_verifier.status != InternetReachabilityVerifier.Status.NetVerified)
            {
                OnStatusChanged(_verifier.status);
            }
        }

        private void OnServerDisconnected(ConnectionStatus status, string message)
        {
            // Shows at most one dialog: it is skipped while a reload is pending, another message
            // box is open or a scene is loading. Confirming reloads to Home, and cancelling does
            // nothing.
            if (!_timeOut && !_messageBox.Visible && !_sceneLoader.IsLoading)
            {
                _messageBox.Show("Server Disconnected", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL",
                    () => { OnReloadApplication(SceneLocation.Home); }, null);
            }
        }

        private void OnReloadApplication(SceneLocation location)
        {
            // The flag is raised before firing, so a disconnect reported while the reload is being
            // handled is already silenced.
            _timeOut = true;
            _applicationReloadSignal.Fire(location);
        }

        private void OnStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            // Only a definite failure counts; NetVerified and PendingVerification are both treated
            // as connected.
            var status = newStatus != InternetReachabilityVerifier.Status.NetVerified &&
                         newStatus != InternetReachabilityVerifier.Status.PendingVerification;

            // Offline mode suppresses the warning. Confirming here reloads to Boot, not Home as
            // the server dialogs do.
            if (!UserSettingsData.OfflineMode && status)
            {
                _messageBox.Show("Internet connection", "Please check your internet connectivity!", MessageBoxType.Confirm,
                    "CONFIRM", "CANCEL", () => { OnReloadApplication(SceneLocation.Boot); }, null);
            }
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            // Reaching Boot or Menus ends any pending reload and checks reachability again, so a
            // connection that is still lost is reported again.
            if (newScene == SceneNames.Boot || newScene == SceneNames.Menus)
            {
                _timeOut = false;
                OnStatusChanged(_verifier.status);
            }

            if (newScene == SceneNames.Menus && oldScene == SceneNames.Boot)
            {
                // The welcome voice plays only on a change from Boot to Menus, not on other
                // arrivals at Menus.
                _audioService.Play(_welcomeVO, null, false);
            }
        }

        private void OnConnectionFailed(ConnectionStatus reason, string message)
        {
            // Unlike the disconnect handler, this one shows its dialog even while a scene is
            // loading.
            if (!_timeOut && !_messageBox.Visible)
            {
                _messageBox.Show("SERVER STATUS", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL",
                    () => { OnReloadApplication(SceneLocation.Home); }, null);
            }
        }
    }
}
