/*
 * Wraps one playback of an audio event for pooled reuse: Play stores the event, clip, mixer group
 * and source, registers a cached finish callback on the source and starts it there, and PlayAgain
 * restarts on the same source. When the source reports it has finished, the callback relays this
 * to every registered AudioEventPlayedHandler, passing this instance. Release unregisters from the
 * source, resets the bit mask and clears all playback state so the instance can be reused.
 */
using System.Collections.Generic;
using Source.Core.BitMasking;
using SBM.DependencyInjection.Factories;
using UnityEngine;
using UnityEngine.Audio;



namespace Source.Core.Audio
{
    public sealed class InternalAudioEvent : Poolable, IInternalAudioEvent
    {
        #region Fields

        private List<AudioEventPlayedHandler> _handlers;
        private IAudioEvent _event;
        private IBitMask _bitMask;
        private IAudioSource _source;
        private AudioClip _audioClip;
        private bool _finished;
        private int _lastClipPlayed;
        private Transform _transformToFollow;
        private Vector3 _positionToFollow;
        private AudioMixerGroup _currentAudioMixerGroup;

        private AudioSourceFinishedHandler _handler;

        #endregion


        #region Creation

        /// <summary>
        /// The finish callback is created once here, so the same delegate instance is later given
        /// to RegisterPlayback and UnregisterPlayback, and Play allocates no new delegate.
        /// </summary>
        public InternalAudioEvent(IBitMask bitMask)
        {
            _bitMask = bitMask;
            // A capacity of 100 is reserved up front, so adding listeners does not grow the list
            // until that count is passed.
            _handlers = new List<AudioEventPlayedHandler>(100);
            _handler = OnSourceFinishPlaying;
        }

        #endregion


        #region Properties

        public IAudioEvent AudioEvent
        {
            get { return _event; }
        }

        public IBitMask UniquelyPlayed
        {
            get { return _bitMask; }
        }

        public bool Finished
        {
            get { return _finished; }
        }

        public IAudioSource AudioSource
        {
            get { return _source; }
        }

        public int LastClipPlayed
        {
            get { return _lastClipPlayed; }
            set { _lastClipPlayed = value; }
        }

        public Transform TransformToFollow
        {
            get { return _transformToFollow; }
            set { _transformToFollow = value; }
        }

        public Vector3 PositionToFollow
        {
            get { return _positionToFollow; }
            set { _positionToFollow = value; }
        }

        public AudioMixerGroup CurrentAudioMixerGroup
        {
            get { return _currentAudioMixerGroup; }
        }

        public int UDID { get; set; }

        #endregion


        #region Factory

        /// <summary>
        /// The callback is removed from the source before _source is cleared, so the source stops
        /// calling back into this instance. The bit mask is reset to value 0 and length 8.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_source != null)
                _source.UnregisterPlayback(_handler);

            if (_bitMask != null)
                _bitMask.Reset();

            _audioClip = null;
            _source = null;
            _event = null;
            _lastClipPlayed = 0;
            _positionToFollow = Vector3.zero;
            _transformToFollow = null;
            _currentAudioMixerGroup = null;
            _finished = false;
            UDID = 0;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Reuses the event and source stored by the last Play. It does not register the finish
        /// callback again, because Play already did. With no source, only the fields change.
        /// </summary>
        public void PlayAgain(AudioClip clip, bool finished, AudioMixerGroup mixerGroup)
        {
            _audioClip = clip;
            _finished = finished;
            _currentAudioMixerGroup = mixerGroup;
            _active = true;

            if (_source != null)
            {
                _source.TransformToFollow = _transformToFollow;
                _source.PositionToFollow = _positionToFollow;
                _source.Play(_event, _audioClip, _currentAudioMixerGroup);
            }
        }

        // Main function to play an audio event. Usually after getting this instance, you will need to 
        // setup the sound position or the audio source to follow
        public void Play(AudioClip clip, IAudioSource source, IAudioEvent audioEvent, bool finished, AudioMixerGroup mixerGroup)
        {
            // The follow transform and position are copied onto the source only inside this call,
            // so set them before calling Play. Later changes reach the source only through
            // PlayAgain.
            _event = audioEvent;
            _source = source;
            _audioClip = clip;
            _finished = finished;
            _currentAudioMixerGroup = mixerGroup;
            _active = true;

            if (_source != null && _event != null)
            {
                // The callback is registered before the source's Play runs, because the source
                // fires its finish handlers right away when it gets a null clip or event, and that
                // must reach this instance.
                _source.RegisterPlayback(_handler);
                _source.TransformToFollow = _transformToFollow;
                _source.PositionToFollow = _positionToFollow;
                _source.Play(_event, _audioClip, _currentAudioMixerGroup);
            }
        }

        // Register a handler which will be fired when the audio event is run
        public void RegisterPlayed(AudioEventPlayedHandler handler)
        {
            _handlers.Add(handler);
        }

        // Unregister an handler from the listeners
        public void UnregisterPlayed(AudioEventPlayedHandler handler)
        {
            _handlers.Remove(handler);
        }

        #endregion

        /// <summary>
        /// The count is read once before the loop, so handlers added during a callback are not
        /// called in this pass. Null entries are skipped.
        /// </summary>
        private void FireEvent()
        {
            List<AudioEventPlayedHandler> handlers = _handlers;
            for (int i = 0, size = handlers.Count; i < size; ++i)
            {
                AudioEventPlayedHandler handler = handlers[i];
                if (handler == null)
                    continue;

                handler.Invoke(this);
            }
        }

        #region Event Reactors

        /// <summary>
        /// Relays the source's parameterless finish notification to the listeners of this event.
        /// </summary>
        private void OnSourceFinishPlaying()
        {
            FireEvent();
        }

        #endregion
    }
}
