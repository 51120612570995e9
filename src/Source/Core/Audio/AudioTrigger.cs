/*
 * Plays or stops one AudioEvent through the injected audio service when the component's lifecycle
 * reaches the moments chosen in _playTrigger and _stopTrigger. It also exposes Play and Stop for
 * Unity Event calls. The id returned by Play is kept so Stop can end that instance, and OnDisable
 * triggers are skipped once the application has begun quitting.
 */
using SBM;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Core.Audio
{
    public sealed class AudioTrigger : SBMBehaviour, IInitialize
    {
        private IAudioService _audioService;

        /// <summary>
        /// -1 means nothing has been started, and Stop ignores it. Each Play overwrites the id, so
        /// only the latest instance can be stopped from here.
        /// </summary>
        private int _audioEventID = -1;
        private bool _applicationQuit = false;

        [SerializeField]
        private AudioTriggerType _playTrigger;

        [SerializeField]
        private AudioTriggerType _stopTrigger;

        [SerializeField]
        private AudioEvent _audioEvent;

        [SerializeField]
        private bool _followTarget;

        [SerializeField]
        private Transform _followTransform;

        public AudioTrigger()
        {
        }

        [Inject]
        public IAudioService AudioService
        {
            get { return _audioService; }
            set { _audioService = value; }
        }

        public void Initialize()
        {
            if (_audioService == null)
            {
                _logger.LogError("Audio trigger has no GameObjectContext.  You must have a game object context attached, with the audio trigger in the Components list in order for it to play.");
            }

            // The OnAwake trigger is handled in Initialize rather than in a Unity Awake method, so
            // it plays only once injection has set the service.
            if (_playTrigger == AudioTriggerType.OnAwake)
            {
                Play();
            }
        }

        private void OnEnable()
        {
            if (_playTrigger == AudioTriggerType.OnEnable)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            // Unity disables objects after OnApplicationQuit while shutting down; this flag keeps
            // those disables from starting or stopping sounds.
            if (!_applicationQuit)
            {
                // If both triggers are OnDisable, only Play runs.
                if (_playTrigger == AudioTriggerType.OnDisable)
                {
                    Play();
                }
                else if (_stopTrigger == AudioTriggerType.OnDisable)
                {
                    Stop();
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Runs after base teardown, and unlike OnDisable it does not check _applicationQuit.
            if (_stopTrigger == AudioTriggerType.OnDestory)
            {
                Stop();
            }
        }

        private void OnApplicationQuit()
        {
            _applicationQuit = true;
        }

        /// <summary>
        /// Used to trigger the play function via a Unity Event system call.
        /// </summary>
        public void Play()
        {
            if (_audioService != null)
            {
                Transform followTarget = null;

                if (_followTarget)
                {
                    // Uses _followTransform when it is assigned, otherwise this component's own
                    // _transform; with _followTarget off, null is passed and no transform is
                    // followed.
                    followTarget = _followTransform != null ? _followTransform : _transform;
                }

                _audioEventID = _audioService.Play(_audioEvent, followTarget);
            }
        }

        /// <summary>
        /// Used to trigger the stop function via a Unity Event system call.
        /// </summary>
        public void Stop()
        {
            if (_audioService != null && _audioEventID != -1)
            {
                _audioService.Stop(_audioEventID);
            }
        }
    }
}
