/*
 * Plays one clip on a Unity AudioSource that is enabled and disabled for reuse, and drives timing
 * itself from Tick. Play applies the event's parameters, positions the source and either starts it
 * at once or leaves it to Tick after a delay. Tick adds up frame time, starts playback once the
 * delay has passed, moves the source after a followed transform, and invokes the finish handlers
 * once the clip's length has elapsed. Initialize must run before Play, because the delay is scaled
 * by the time per frame it caches. Release clears the handlers and stops and disables the source.
 */
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Tickers;
using Source.Game.Objects;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    public sealed class PoolableAudioSource : SBMBehaviour, IPoolable, IAudioSource, ITickable, IInitialize
    {
        #region Fields

        [SerializeField] private AudioSource _source = default;

        /// <summary>
        /// Seconds counted since the delay ended, compared against _playTime, which is the clip
        /// length.
        /// </summary>
        private float _currentTime;          // For the playing the audio clip
        private float _playTime;
        private float _timePerFrame;         // Used to calculate the delay more precisely

        /// <summary>
        /// Seconds counted since Play, compared against _delay, which is in seconds after scaling
        /// by _timePerFrame.
        /// </summary>
        private float _currentDelayTime;     // For the delay before playing
        private float _delay;

        private bool _playing;               // Internal, are we playing
        private Transform _sourceTransform;  // Cached audio source transform, myself!
        private Transform _transformToFollow;
        private Vector3 _positionToFollow;
        private bool _hasTransformToFollow;

        private List<AudioSourceFinishedHandler> _eventHandlers;
        private bool _finished;              // Finish is set by the audio event

        #endregion


        #region Properties

        public Transform TransformToFollow
        {
            get { return _transformToFollow; }
            set
            {
                _transformToFollow = value;
                _hasTransformToFollow = _transformToFollow != null;
            }
        }

        public Vector3 PositionToFollow
        {
            get { return _positionToFollow; }
            set { _positionToFollow = value; }
        }

        /// <summary>
        /// Hides the base Active, so "active" here means the Unity AudioSource component is
        /// enabled. That holds between Create and Release.
        /// </summary>
        public new bool Active
        {
            get { return _source.enabled; }
        }

        #endregion


        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            if (_source == null)
            {
                LogError("Audio source reference is not set! GameObject: {0}", name);
            }
            else
            {
                // If the AudioSource reference is missing, _sourceTransform stays null and the
                // error is logged.
                _sourceTransform = _transform;
            }

            _eventHandlers = new List<AudioSourceFinishedHandler>();
        }

        #endregion


        #region Updateables

        public void Initialize()
        {
            _timePerFrame = ClientPhysics.TimePerFrame;
        }

        /// <summary>
        /// Once the delay has passed, the source is started only once, guarded by _playing. After
        /// _currentTime reaches the clip length, the finish handlers are invoked on each tick until
        /// Play resets the timers or Release disables the source.
        /// </summary>
        public void Tick()
        {
            if (Active)    // Checks if we have played something
            {
                _currentDelayTime += Time.deltaTime;
                if (_currentDelayTime >= _delay)
                {
                    if (!_playing)
                    {
                        _playing = true;

                        _source.Play();
                    }

                    _currentTime += Time.deltaTime;
                    if (_currentTime >= _playTime)
                    {
                        FireEvent();
                    }
                }

                // Check if the source is flagged to follow a transform
                // If so update its position
                //   Cannnot flash the source since we still need to play audio
                if (_hasTransformToFollow && _transformToFollow != null)
                {
                    _sourceTransform.position = _transformToFollow.position;
                }
            }
        }

        #endregion


        #region Factory

        public void Create()
        {
            // Enabling the AudioSource is what makes Tick start processing this source.
            _source.enabled = true;
        }

        public void Release()
        {
            _playing = false;
            _positionToFollow = Vector3.zero;
            _transformToFollow = null;
            _hasTransformToFollow = false;
            _eventHandlers.Clear();
            // Stop runs before the source is disabled, because it clears the clip and mixer group
            // only while the source is enabled.
            Stop();

            _source.enabled = false;
        }

        #endregion


        #region Public Methods

        public void Stop()
        {
            _playing = false;

            if (_source.enabled)
            {
                _source.clip = null;
                _source.outputAudioMixerGroup = null;
                _source.Stop();
            }
        }

        public void Play(IAudioEvent audioEvent, AudioClip clip, AudioMixerGroup audioMixerGroup)
        {
            // ReferenceEquals skips Unity's overloaded null check for the AudioSource. If the
            // event or clip is null, nothing plays, and the handlers are told the playback has
            // finished.
            if (!ReferenceEquals(_source, null) && audioEvent != null && clip != null)
            {
                var paramData = audioEvent.AudioSourceParams;

                _playTime = clip.length;
                _currentTime = 0.0f;
                _currentDelayTime = 0.0f;
                _delay = 0.0f;
                _playing = false;

                _source.loop = audioEvent.Loop;
                _source.clip = clip;
                _source.outputAudioMixerGroup = audioMixerGroup;

                if (paramData != null)
                {
                    // The delay is given in frames and converted to seconds. For example, a Delay
                    // of 3 with a _timePerFrame of 0.02 gives 0.06 s, measured against the
                    // Time.deltaTime that Tick adds up. With no params the delay stays 0.
                    _delay = (paramData.RandomDelay ?
                        Random.Range(paramData.MinDelay, paramData.MaxDelay) : paramData.Delay) * _timePerFrame;

                    _source.priority = paramData.Priority;
                    _source.volume = paramData.RandomVolume ?
                        Random.Range(paramData.MinVolume, paramData.MaxVolume) : paramData.Volume;

                    _source.pitch = paramData.RandomPitch ?
                        Random.Range(paramData.MinPitch, paramData.MaxPitch) : paramData.Pitch;

                    _source.panStereo = paramData.StereoPan;
                    _source.spatialBlend = paramData.SpatialBlend;
                    _source.reverbZoneMix = paramData.ReverbZoneMix;
                    _source.dopplerLevel = paramData.DopplerLevel;
                    _source.rolloffMode = paramData.VolumeRolloff;
                    _source.minDistance = paramData.MinDistance;
                    _source.maxDistance = paramData.MaxDistance;
                }

                // A followed transform takes precedence over the fixed position. This sets the
                // start position, and Tick keeps it updated afterwards.
                if (_hasTransformToFollow)
                {
                    _sourceTransform.position = _transformToFollow.position;
                }
                else
                {
                    _sourceTransform.position = _positionToFollow;
                }

                // If there is no delay we play it right away
                if (_delay == 0.0f)
                {
                    _playing = true;

                    // A looping clip that is already playing is not restarted. Setting _playing
                    // stops Tick from calling Play again.
                    if (!_source.loop || !_source.isPlaying)
                        _source.Play();
                }
            }
            else
            {
                // If we never played the audio, just fire the event
                FireEvent();
            }
        }

        public void RegisterPlayback(AudioSourceFinishedHandler handler)
        {
            _eventHandlers.Add(handler);
        }

        public void UnregisterPlayback(AudioSourceFinishedHandler handler)
        {
            _eventHandlers.Remove(handler);
        }

        #endregion

        /// <summary>
        /// The count is read once, so handlers added during a callback wait for the next call. Null
        /// entries are skipped.
        /// </summary>
        private void FireEvent()
        {
            List<AudioSourceFinishedHandler> handlers = _eventHandlers;
            for (int i = 0, size = handlers.Count; i < size; ++i)
            {
                AudioSourceFinishedHandler handler = handlers[i];
                if (handler == null)
                    continue;

                handler.Invoke();
            }
        }
    }
}
