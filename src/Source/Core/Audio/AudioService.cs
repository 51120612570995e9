/*
 * Plays pooled audio by turning AudioEvent assets into tracked playback instances. LoadAudioData
 * asks the resource service for the AudioEvent assets, which arrive in _audioEvents through
 * OnAudioAssetsLoaded. The public Play overloads either look an event up by type or take it
 * directly, and all of them funnel into the private Play. That method applies the event's mode
 * rules and uses SpawnEvent to pair a pooled source with a pooled internal event, filing each
 * instance in _internalEvents under a new integer id. Each instance reports back through
 * OnFinishPlayingAudioEvent, which either moves on to the next clip with PlayAgain or returns both
 * pooled objects; Stop, StopAll and the reload handler all end instances through Stop.
 */
using SBM;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Core.AssetBundleServices;
using Source.Core.BitMasking;
using Source.Core.Connectivity;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.UI.Menus.Settings;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    public sealed class AudioService : IAudioService
    {
        private ISBMLog _logger;

        /// <summary>
        /// Event assets delivered by OnAudioAssetsLoaded; FindAudioEvent searches this list, so it
        /// must have been filled by the LoadAudioData callback before any lookup by type.
        /// </summary>
        private List<AudioEvent> _audioEvents;
        private IFactory<PoolableAudioSource> _audioFactory;
        private IFactory<IInternalAudioEvent> _internalEventFactory;
        /// <summary>
        /// Live instances keyed by the id that Play returns. An entry stays here from SpawnEvent
        /// until ReleaseInternalAudioEvent removes it, so the counts and lookups below see every
        /// unreleased instance.
        /// </summary>
        private Dictionary<int, IInternalAudioEvent> _internalEvents;
        private AudioListener _audioListener;
        private ApplicationReloadSignal _applicationReloaded;
        private AudioEventPlayedHandler _played;
        private IResourceService _resourceService;
        private AudioMixer _audioMixer;
        private UserSettingsData _userSettings;
        private AnimationCurve _attenuationCurve;
        private float _muteVolume;
        private float _maxVolume;
        /// <summary>
        /// Next id to hand out; SpawnEvent post-increments it, so ids run 0, 1, 2 and so on until
        /// OnApplicationReloaded resets the counter.
        /// </summary>
        private int _udidGenerator;
        /// <summary>
        /// Scratch list reused by StopAll and OnApplicationReloaded to collect ids before stopping
        /// them, because Stop removes entries from _internalEvents and a Dictionary cannot be
        /// modified while it is being enumerated.
        /// </summary>
        private List<int> _removeAudioEventHashList;

        public AudioService
            (
            ISBMLog logger,
            IFactory<PoolableAudioSource> factory,
            IFactory<IInternalAudioEvent> internalEventFactory,
            IResourceService resourceService,
            ApplicationReloadSignal applicationReloadSignal,
            AudioMixer audioMixer,
            UserSettingsData userSettingsData,
            AnimationCurve attenuationCurve,
            float muteVolume,
            float maxVolume
            )
        {
            _logger = logger;
            _audioFactory = factory;
            _internalEventFactory = internalEventFactory;
            _applicationReloaded = applicationReloadSignal;
            // Built once, so the same delegate instance passed to RegisterPlayed in SpawnEvent can
            // later be passed to UnregisterPlayed and match.
            _played = new AudioEventPlayedHandler(OnFinishPlayingAudioEvent);
            _resourceService = resourceService;
            _userSettings = userSettingsData;
            _attenuationCurve = attenuationCurve;
            _muteVolume = muteVolume;
            _maxVolume = maxVolume;
            _audioMixer = audioMixer;
            _removeAudioEventHashList = new List<int>();

            // Missing dependencies are logged, not thrown; Play, LoadAudioData and the release
            // path check these fields again before use.
            if (_audioFactory == null)
            {
                _logger.LogError("Audio factory not found!");
            }

            if (_internalEventFactory != null)
            {
                // The dictionary is only created when the event factory exists; the capacity of 50
                // is a presize, not a limit.
                _internalEvents = new Dictionary<int, IInternalAudioEvent>(50);
            }
            else
            {
                _logger.LogError("Internal event factory not found!");
            }

            if (_applicationReloaded != null)
            {
                _applicationReloaded.Event += OnApplicationReloaded;
            }
            else
            {
                _logger.LogError("Application reload signal not found!");
            }

            if(_resourceService == null)
            {
                _logger.LogError("Resource service not found!");
            }

            if (_userSettings != null)
            {
                // Pushes the saved percentages into the mixer at construction, so volumes match
                // the user's settings before anything plays.
                SetVolume();
            }
            else
            {
                _logger.LogError($"{nameof(_userSettings)} is not found!");
            }

            // The service owns its AudioListener on a GameObject that DontDestroyOnLoad keeps
            // across scene loads; Dispose destroys it.
            GameObject audioListenerObject = new GameObject("Audio Listener");
            GameObject.DontDestroyOnLoad(audioListenerObject);

            _audioListener = audioListenerObject.AddComponent<AudioListener>();
        }

        public AudioListener AudioListener => _audioListener;

        public AudioSettingsData AudioVolumes => _userSettings.AudioSettingsData;

        /// <summary>
        /// Returns pooled objects through their factories, destroys the listener object and removes
        /// the reload subscription, then drops references.
        /// </summary>
        public void Dispose()
        {
            if (_audioFactory != null)
            {
                _audioFactory.Clear();
            }

            if (_internalEventFactory != null)
            {
                _internalEventFactory.Clear();
            }

            if (_audioListener != null)
            {
                GameObject.Destroy(_audioListener.gameObject);
            }

            if (_applicationReloaded != null)
            {
                _applicationReloaded.Event -= OnApplicationReloaded;
            }

            if (_internalEvents != null)
            {
                _internalEvents.Clear();
            }

            _internalEvents = null;
            _resourceService = null;
            _userSettings = null;
            _audioMixer = null;
            _removeAudioEventHashList = null;
        }

        public void LoadAudioData()
        {
            if (_resourceService != null)
            {
                // The event list is filled only when the resource service invokes
                // OnAudioAssetsLoaded for the audio bundle, not when this call returns.
                _resourceService.GetAllAssets<AudioEvent>(AssetBundleUtility.GetAssetBundleName(AssetBundleType.audio, string.Empty), OnAudioAssetsLoaded);
            }
        }

        /// <summary>
        /// The sound keeps to a fixed world position, so no transform is passed on; the result is
        /// the id from the private Play, or -1 when the type is not loaded.
        /// </summary>
        public int Play(AudioEventType audioEventType, Vector3 positionToFollow, bool isLocalPlayerOutput = false)
        {
            IAudioEvent audioEvent = FindAudioEvent(audioEventType);
            int udid = -1;

            if (audioEvent != null)
            {
                udid = Play(audioEvent, isLocalPlayerOutput, null, positionToFollow);
            }
            else
            {
                _logger.LogError("Unable to play audio event! Type: {0}", audioEventType);
            }

            return udid;
        }

        /// <summary>
        /// With no transform given, Vector3.zero is passed on as the position.
        /// </summary>
        public int Play(AudioEventType audioEventType, Transform transformToFollow = null, bool isLocalPlayerOutput = false)
        {
            IAudioEvent audioEvent = FindAudioEvent(audioEventType);
            int udid = -1;

            if (audioEvent != null)
            {
                udid = Play(audioEvent, isLocalPlayerOutput, transformToFollow, Vector3.zero);
            }
            else
            {
                _logger.LogError("Unable to play audio event! Type: {0}", audioEventType);
            }

            return udid;
        }

        public int Play(IAudioEvent audioEvent, Transform transformToFollow = null, bool isLocalPlayerOutput = false)
        {
            int udid = -1;

            if (audioEvent != null)
            {
                udid = Play(audioEvent, isLocalPlayerOutput, transformToFollow, Vector3.zero);

                // Only -1 is logged here; the -2 and -3 refusals from the mode rules are returned
                // without a log.
                if (udid == -1)
                {
                    _logger.LogError("Unable to play audio event! Event: {0} Transform: {1} isLocalPlayer: {2}", audioEvent, transformToFollow, isLocalPlayerOutput);
                }
            }

            return udid;
        }

        public int Play(IAudioEvent audioEvent, Vector3 positionToFollow, bool isLocalPlayerOutput = false)
        {
            int udid = -1;

            if (audioEvent != null)
            {
                udid = Play(audioEvent, isLocalPlayerOutput, null, positionToFollow);

                if (udid == -1)
                {
                    _logger.LogError("Unable to play audio event! Event: {0} positionToFollow: {1} isLocalPlayer: {2}", audioEvent, positionToFollow, isLocalPlayerOutput);
                }
            }

            return udid;
        }

        /// <summary>
        /// Returns the new instance id, or one of three refusal codes. It gives -1 if nothing
        /// started, -2 if a Sequence event already has a live instance, or -3 if a Loopable, Random
        /// or RandomlyUnique event already has MaxSources live instances. For Simultaneously, each
        /// clip gets its own instance and only the last id is returned, so stopping that id affects
        /// only the last clip.
        /// </summary>
        private int Play(IAudioEvent audioEvent, bool isLocalPlayerOutput, Transform transformToFollow, Vector3 positionToFollow)
        {
            int udid = -1;

            if (_audioFactory != null && audioEvent != null)
            {
                if (audioEvent.Clips != null && audioEvent.Clips.Count > 0 && _internalEventFactory != null)
                {
                    AudioModeType audioModeType = audioEvent.ModeType;
                    List<AudioClip> clips = audioEvent.Clips;
                    AudioClip clipToPlay = null;
                    bool loop = audioEvent.Loop;
                    int clipCount = clips.Count;
                    // Counts live instances of this exact asset by reference. For example, with
                    // MaxSources 2 and two instances still in the dictionary, a third request gets
                    // -3.
                    int numSourcesPlaying = GetNumSourcesPlaying(audioEvent);
                    int maxSources = audioEvent.MaxSources;
                    // Only the Sequence branch uses this: any live instance of the same asset
                    // blocks a new start.
                    IInternalAudioEvent playingEvent = FindPlayingEvent(audioEvent);
                    IInternalAudioEvent newEvent = null;
                    PoolableAudioSource source = null;
                    // Resolved once before the switch, so every instance spawned in this call gets
                    // the same group; it is null when the event names no output or the lookup
                    // fails.
                    AudioMixerGroup group = FindAudioMixerGroup(isLocalPlayerOutput, audioEvent);

                    switch (audioModeType)
                    {
                        // Loopable starts on clips[0] with the flag false. PlayAgain then repeats
                        // clips[1], and Stop switches to clips[2], so the list is indexed as first
                        // clip, repeated clip and stop clip.
                        case AudioModeType.Loopable:
                            if (numSourcesPlaying < maxSources)
                            {
                                clipToPlay = clips[0];
                                udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
                                newEvent.Play(clipToPlay, source, audioEvent, false, group);
                            }
                            else
                            {
                                udid = -3;
                            }
                            break;
                        case AudioModeType.Random:
                            if (numSourcesPlaying < maxSources)
                            {
                                // Random.Range with int arguments excludes the upper bound, so
                                // index falls in 0..clipCount-1 and the check passes; for example,
                                // 3 clips give 0, 1 or 2.
                                int index = Random.Range(0, clipCount);
                                if (index >= 0 && index < clipCount)
                                {
                                    clipToPlay = clips[index];
                                    udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
                                    // The flag is !loop, so a non-looping event passes true and a
                                    // looping one passes false.
                                    newEvent.Play(clipToPlay, source, audioEvent, !loop, group);
                                }
                            }
                            else
                            {
                                udid = -3;
                            }
                            break;
                        case AudioModeType.RandomlyUnique: // <- plays every clip once
                            if (numSourcesPlaying < maxSources)
                            {
                                int index = Random.Range(0, clipCount);
                                if (index >= 0 && index < clipCount)
                                {
                                    clipToPlay = clips[index];
                                    udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
                                    newEvent.Play(clipToPlay, source, audioEvent, !loop, group);
                                }
                                else
                                {
                                    udid = -3;
                                }

                                // Marks the first clip's index in the new instance's mask, so
                                // PlayAgain will not pick that clip again before every bit is set.
                                if (newEvent != null)
                                {
                                    IBitMask bitmask = newEvent.UniquelyPlayed;

                                    if (bitmask != null)
                                    {
                                        bitmask.SetTrue(index);
                                    }
                                }
                            }
                            break;
                        case AudioModeType.Sequence:
                            // A Sequence allows one live instance per asset. The flag is true only
                            // for a one-clip sequence, since later clips are advanced by
                            // PlayAgain.
                            if (playingEvent == null)
                            {
                                clipToPlay = clips[0];
                                udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
                                newEvent.Play(clipToPlay, source, audioEvent, clipCount == 1, group);
                            }
                            else
                            {
                                udid = -2;
                            }
                            break;
                        case AudioModeType.Simultaneously:
                            // One instance per clip, all started in this call, with no MaxSources
                            // check.
                            for (int i = 0; i < clips.Count; ++i)
                            {
                                clipToPlay = clips[i];
                                udid = SpawnEvent(transformToFollow, positionToFollow, out newEvent, out source);
                                newEvent.Play(clipToPlay, source, audioEvent, !loop, group);
                            }
                            break;
                        default:
                            _logger.LogError($"No handling for {nameof(AudioModeType)} {audioModeType}");
                            break;
                    }
                }
                else
                {
                    // Reached when the event has no clips or the event factory is missing; udid
                    // stays -1.
                    _logger.LogError("Unable to play audio event! Event: {0}", audioEvent.EventType);
                }
            }

            return udid;
        }

        /// <summary>
        /// Pairs a pooled source with a pooled internal event, hooks the completion callback, sets
        /// what to follow and files the instance under a fresh id. If the event factory yields
        /// null, it returns -1 and adds nothing.
        /// </summary>
        private int SpawnEvent(Transform transformToFollow, Vector3 positionToFollow, out IInternalAudioEvent newEvent, out PoolableAudioSource source)
        {
            int udid = -1;

            // Spawn AudioSource and InternalAudioEvents from pool
            source = _audioFactory.Spawn();
            newEvent = _internalEventFactory.Spawn();

            if (newEvent != null)
            {
                newEvent.RegisterPlayed(_played);
                newEvent.TransformToFollow = transformToFollow;
                newEvent.PositionToFollow = positionToFollow;
                // Post-increment gives the first instance 0 and the next 1. Dictionary.Add throws
                // if a key is already present, which is why the counter is reset only when the
                // dictionary is empty.
                udid = _udidGenerator++;
                newEvent.UDID = udid;

                _internalEvents.Add(udid, newEvent);
            }

            return udid;
        }

        /// <summary>
        /// Runs when an instance ends a clip but is not Finished: it chooses the next clip by mode
        /// and restarts the same instance. The instance keeps its id and its current mixer group.
        /// </summary>
        private void PlayAgain(IInternalAudioEvent playingEvent)
        {
            if (playingEvent != null && _internalEventFactory != null)
            {
                IAudioEvent audioEvent = playingEvent.AudioEvent;
                AudioModeType audioModeType = audioEvent.ModeType;
                List<AudioClip> clips = audioEvent.Clips;
                AudioClip clipToPlay = null;
                bool loop = audioEvent.Loop;
                int clipCount = clips.Count;

                switch (audioModeType)
                {
                    case AudioModeType.Loopable:
                        if (playingEvent != null && !playingEvent.Finished)
                        {
                            // A second clip is needed to repeat; a one-clip Loopable event only
                            // logs here and is not restarted.
                            if (1 < clipCount)
                            {
                                clipToPlay = clips[1];
                                playingEvent.PlayAgain(clipToPlay, false, playingEvent.CurrentAudioMixerGroup);
                            }
                            else
                            {
                                _logger.LogError("Attempting to play the loop sound for: {0} with a clipCount of: {1}", audioEvent.EventType, clipCount);
                            }
                        }
                        break;
                    case AudioModeType.Random:
                        int index = Random.Range(0, clipCount);
                        if (index >= 0 && index < clipCount)
                        {
                            clipToPlay = clips[index];
                            playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
                        }
                        break;
                    case AudioModeType.RandomlyUnique: // <- plays every clip once
                        if (playingEvent != null)
                        {
                            IBitMask bitmask = playingEvent.UniquelyPlayed;

                            if (bitmask != null)
                            {
                                int i = 0;
                                bool checked_every_bit = false;
                                bool faded_clip_found = false;

                                // True when the low clipCount bits are all set, meaning every clip
                                // has played in this round; for 3 clips the target is 2^3 - 1 = 7,
                                // binary 111.
                                checked_every_bit = bitmask.IntValue == ((int)Mathf.Pow(2, clipCount) - 1);

                                if (checked_every_bit)
                                {
                                    // Reset(0, 8) runs once a full round is done, before the
                                    // search below for an unset bit.
                                    bitmask.Reset(0, 8);
                                }

                                // Draws random indices until one with a clear bit turns up, then
                                // sets that bit and takes its clip. For example, with bits 101
                                // over 3 clips only index 1 is accepted.
                                while (!faded_clip_found)
                                {
                                    i = Random.Range(0, clipCount);
                                    
                                    if (!bitmask.GetBit(i))
                                    {
                                        faded_clip_found = true;
                                        bitmask.SetTrue(i);
                                        clipToPlay = clips[i];
                                    }
                                }

                                playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
                            }
                        }
                        break;
                    case AudioModeType.Sequence:
                        if (playingEvent != null && !playingEvent.Finished)
                        {
                            // Advances with wraparound: with 3 clips, 0 goes to 1, 1 goes to 2 and
                            // 2 goes back to 0.
                            int lastClipPlayed = (playingEvent.LastClipPlayed + 1) % clips.Count;
                            clipToPlay = clips[lastClipPlayed];
                            playingEvent.LastClipPlayed = lastClipPlayed;
                            // The flag is true only on the last index of a non-looping sequence; a
                            // looping sequence always passes false and keeps wrapping.
                            playingEvent.PlayAgain(clipToPlay, !loop && lastClipPlayed == (clips.Count - 1), playingEvent.CurrentAudioMixerGroup);
                        }
                        break;
                    case AudioModeType.Simultaneously:
                        // Replays the clip at LastClipPlayed as long as that index is below
                        // clipCount.
                        if (playingEvent != null && playingEvent.LastClipPlayed < clipCount)
                        {
                            clipToPlay = clips[playingEvent.LastClipPlayed];
                            playingEvent.PlayAgain(clipToPlay, !loop, playingEvent.CurrentAudioMixerGroup);
                        }
                        break;
                    default:
                        _logger.LogError($"No handling for {nameof(AudioModeType)} {audioModeType}");
                        break;
                }
            }
        }

        /// <summary>
        /// Stopping a Loopable event with at least three clips does not release it: the instance
        /// switches to clips[2] with the flag true and stays in _internalEvents until its
        /// completion callback releases it. Every other case releases the pooled objects at once.
        /// Unknown ids are ignored.
        /// </summary>
        public void Stop(int id)
        {
            if (_internalEvents != null && _internalEvents.ContainsKey(id))
            {
                IInternalAudioEvent internalEvent = _internalEvents[id];

                if (internalEvent != null)
                {
                    IAudioEvent audioEvent = internalEvent.AudioEvent;

                    if (audioEvent != null && audioEvent.ModeType == AudioModeType.Loopable && audioEvent.Clips != null && audioEvent.Clips.Count > 2)
                    {
                        AudioClip loopClip = audioEvent.Clips[2];

                        internalEvent.PlayAgain(loopClip, true, internalEvent.CurrentAudioMixerGroup);
                    }
                    else
                    {
                        ReleaseInternalAudioEvent(internalEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Matches on EventType, not asset reference, and only Active instances; ids are collected
        /// first because Stop can remove entries from the dictionary being walked.
        /// </summary>
        public void StopAll(AudioEvent audioEvent)
        {
            if (audioEvent != null)
            {
                foreach (KeyValuePair<int, IInternalAudioEvent> item in _internalEvents)
                {
                    IInternalAudioEvent pair = item.Value;

                    if (pair.Active && pair.AudioEvent.EventType == audioEvent.EventType)
                    {
                        _removeAudioEventHashList.Add(item.Key);
                    }
                }

                int count = _removeAudioEventHashList.Count;

                for (int i = 0; i < count; i++)
                {
                    int hash = _removeAudioEventHashList[i];
                    Stop(hash);
                }

                _removeAudioEventHashList.Clear();
            }
        }

        /// <summary>
        /// Any entry still in _internalEvents counts, including one playing its stop clip after
        /// Stop, because Active is not checked here.
        /// </summary>
        public bool IsPlaying(AudioEventType type)
        {
            bool playing = false;

            foreach (KeyValuePair<int, IInternalAudioEvent> item in _internalEvents)
            {
                IInternalAudioEvent pair = item.Value;

                if (pair.AudioEvent.EventType == type)
                {
                    playing = true;
                    break;
                }
            }

            return playing;
        }

        /// <summary>
        /// Linear search that returns the first loaded asset with this EventType, or null after
        /// logging.
        /// </summary>
        private IAudioEvent FindAudioEvent(AudioEventType type)
        {
            IAudioEvent audioEvent = null;
            int count = _audioEvents.Count;

            for (int i = 0; i < count; i++)
            {
                IAudioEvent item = _audioEvents[i];

                if (item != null && item.EventType == type)
                {
                    audioEvent = item;
                    break;
                }
            }

            if (audioEvent == null)
            {
                _logger.LogError("Unable to find audio event for type: {0}", type);
            }

            return audioEvent;
        }

        /// <summary>
        /// Returns the first live instance that uses this same asset reference; when there are
        /// several, which one comes back follows dictionary enumeration order.
        /// </summary>
        private IInternalAudioEvent FindPlayingEvent(IAudioEvent audioEvent)
        {
            IInternalAudioEvent audioSource = null;

            foreach (KeyValuePair<int, IInternalAudioEvent> item in _internalEvents)
            {
                IInternalAudioEvent playingEvent = item.Value;

                if (playingEvent.AudioEvent == audioEvent)
                {
                    audioSource = playingEvent;
                    break;
                }
            }

            return audioSource;
        }

        private int GetNumSourcesPlaying(IAudioEvent audioEvent)
        {
            int numSources = 0;

            foreach (KeyValuePair<int, IInternalAudioEvent> item in _internalEvents)
            {
                IInternalAudioEvent playingEvent = item.Value;

                if (playingEvent.AudioEvent == audioEvent)
                {
                    numSources++;
                }
            }

            return numSources;
        }

        /// <summary>
        /// Unhooks the callback, drops the id, then returns both pooled objects; the source is cast
        /// back to PoolableAudioSource for its factory.
        /// </summary>
        private void ReleaseInternalAudioEvent(IInternalAudioEvent internalAudioEvent)
        {
            if (internalAudioEvent != null && _audioFactory != null && _internalEventFactory != null)
            {
                internalAudioEvent.UnregisterPlayed(_played);
                _internalEvents.Remove(internalAudioEvent.UDID);
                _audioFactory.Despawn(internalAudioEvent.AudioSource as PoolableAudioSource);
                _internalEventFactory.Despawn(internalAudioEvent);
            }
        }

        /// <summary>
        /// Applies all three stored percentages at once. AudioMixer.SetFloat returns false when no
        /// exposed parameter has that name, and that case is logged.
        /// </summary>
        public void SetVolume()
        {
            AudioSettingsData audioSettings = _userSettings.AudioSettingsData;

            if (_audioMixer != null)
            {
                if (!_audioMixer.SetFloat("MusicVolume", GetAttenuation(audioSettings.MusicVolume)))
                {
                    _logger.LogError($"Unable to set {"MusicVolume"} Volume: {audioSettings.MusicVolume}");
                }

                if (!_audioMixer.SetFloat("VOVolume", GetAttenuation(audioSettings.VOVolume)))
                {
                    _logger.LogError($"Unable to set {"VOVolume"} Volume: {audioSettings.VOVolume}");
                }

                if (!_audioMixer.SetFloat("SFXVolume", GetAttenuation(audioSettings.SFXVolume)))
                {
                    _logger.LogError($"Unable to set {"SFXVolume"} Volume: {audioSettings.SFXVolume}");
                }
            }
        }

        /// <summary>
        /// Maps a 0..100 percentage to a mixer value in three steps: scale it to 0..1, shape it
        /// with _attenuationCurve, then remap the curve output from 0..1 onto
        /// _muteVolume.._maxVolume. For example, 50 becomes 0.5 before the curve; with the
        /// installer defaults, a curve output of 0 lands on -80 and 1 lands on 0.
        /// </summary>
        private float GetAttenuation(float percentage)
        {
            float roundedPercentage = percentage * 0.01f;
            return MathUtility.RemapNumber(_attenuationCurve.Evaluate(roundedPercentage), 0, 1, _muteVolume, _maxVolume);
        }

        /// <summary>
        /// Applies the value to the mixer first, then stores the percentage in the user settings
        /// even when the mixer is missing, so a later SetVolume can apply it again.
        /// </summary>
        public void SetMusicVolume(float percentage)
        {
            if (_audioMixer != null)
            {
                if (!_audioMixer.SetFloat("MusicVolume", GetAttenuation(percentage)))
                {
                    _logger.LogError($"Unable to set {"MusicVolume"} Volume: {percentage}");
                }
            }

            _userSettings.AudioSettingsData.MusicVolume = percentage;
        }

        public void SetVOVolume(float percentage)
        {
            if (_audioMixer != null)
            {
                if (!_audioMixer.SetFloat("VOVolume", GetAttenuation(percentage)))
                {
                    _logger.LogError($"Unable to set {"VOVolume"} Volume: {percentage}");
                }
            }

            _userSettings.AudioSettingsData.VOVolume = percentage;
        }

        public void SetSoundEffectVolume(float percentage)
        {
            if (_audioMixer != null)
            {
                if (!_audioMixer.SetFloat("SFXVolume", GetAttenuation(percentage)))
                {
                    _logger.LogError($"Unable to set {"SFXVolume"} Volume: {percentage}");
                }
            }

            _userSettings.AudioSettingsData.SFXVolume = percentage;
        }

        /// <summary>
        /// Uses LocalOutput for local-player sounds and Output otherwise; an empty name or the
        /// literal "None" means no group. FindMatchingGroups can match several groups for one path,
        /// and the first is used.
        /// </summary>
        private AudioMixerGroup FindAudioMixerGroup(bool localGroup, IAudioEvent audioEvent)
        {
            AudioMixerGroup group = null;
            string output = localGroup ? audioEvent.LocalOutput : audioEvent.Output;

            if (!string.IsNullOrEmpty(output) && output != "None")
            {
                AudioMixerGroup[] groups = _audioMixer.FindMatchingGroups(output);
                
                if (groups == null || groups.Length == 0)
                {
                    _logger.LogError("Unable to find AudioMixerGroup '{0}' for AudioEvent: {1}", output, audioEvent);
                }
                else
                {
                    group = groups[0];
                }
            }

            return group;
        }

        /// <summary>
        /// Completion callback registered in SpawnEvent: an instance that is not Finished continues
        /// through PlayAgain, and a finished one is released to the pools.
        /// </summary>
        private void OnFinishPlayingAudioEvent(IInternalAudioEvent internalAudioEvent)
        {
            if (internalAudioEvent != null && internalAudioEvent.AudioEvent != null)
            {
                bool finished = internalAudioEvent.Finished;

                if (!finished)
                {
                    PlayAgain(internalAudioEvent);
                }
                else
                {
                    ReleaseInternalAudioEvent(internalAudioEvent);
                }
            }
        }

        /// <summary>
        /// Copies the array into a new list, replacing any earlier event set.
        /// </summary>
        private void OnAudioAssetsLoaded(AudioEvent[] assetsFound)
        {
            _audioEvents = new List<AudioEvent>(assetsFound);
        }

        /// <summary>
        /// Stops every Active instance on reload, collecting ids first because Stop may remove
        /// entries during the walk.
        /// </summary>
        private void OnApplicationReloaded(SceneLocation location)
        {
            foreach (KeyValuePair<int, IInternalAudioEvent> item in _internalEvents)
            {
                IInternalAudioEvent activeEvent = item.Value;

                if (activeEvent.Active)
                {
                    _removeAudioEventHashList.Add(activeEvent.UDID);
                }
            }

            int count = _removeAudioEventHashList.Count;

            for (int i = 0; i < count; i++)
            {
                int hash = _removeAudioEventHashList[i];
                Stop(hash);
            }

            _removeAudioEventHashList.Clear();

            // The counter restarts only on the main menu, and only once the dictionary is empty.
            // For example, a Loopable instance still playing its stop clip keeps the counter
            // running, so a new id cannot collide with its key.
            if (location == SceneLocation.MainMenu && _internalEvents.Count == 0)
            {
                _udidGenerator = 0;
            }
        }
    }
}
