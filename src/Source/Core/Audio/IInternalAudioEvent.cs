using SBM.DependencyInjection.Factories;
using Source.Core.BitMasking;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    /// <summary>
    /// Representative of the pairing between a parent AudioEvent for a given game object, 
    /// </summary>
    public interface IInternalAudioEvent : IPoolable
    {
        /// <summary>
        /// Parent audio event used to pair multiple audio sources to a single game object, 
        /// to allow for the temporary pairing of multiple sources, such as in intro, loop, and outro situations
        /// </summary>
        IAudioEvent AudioEvent { get; }

        /// <summary>
        /// An optional Bitmask that represents the audio clips that have been played for the given AudioEvent
        /// </summary>
        IBitMask UniquelyPlayed { get; }

        /// <summary>
        /// True if played once, false if played more than once
        /// </summary>
        bool Finished { get; }

        /// <summary>
        /// Representative of the Audio Source component currently playing the audio clip, may be null if transform to Follow and position to follow is valid 
        /// </summary>
        IAudioSource AudioSource { get; }

        /// <summary>
        /// Last clip played from within a list of clips.
        /// Used to determine which clip is available next, if a list of clips applies
        /// </summary>
        int LastClipPlayed { get; set; }

        /// <summary>
        /// Referenced transform if AudioSource is not valid.
        /// If AudioSource and TransformToFollow are unassigned, this is a fire and forget audio source
        /// </summary>
        Transform TransformToFollow { get; set; }

        /// <summary>
        /// Position to follow if TransformToFollow is not valid.
        /// If AudioSource and PositionToFollow are unassigned, this is a fire and forget audio source
        /// </summary>
        Vector3 PositionToFollow { get; set; }

        /// <summary>
        /// The current mixer group, derived from the AudioMixer which was used to play the Audio Event (if any).
        /// </summary>
        AudioMixerGroup CurrentAudioMixerGroup { get; }

        /// <summary>
        /// Unique Device Identifer for the given audio event, 
        /// used as a shortcut to determine if an audio event is 
        /// currently owned by an audio manager or not
        /// </summary>
        int UDID { get; set; }

        /// <summary>
        /// Play a given audio clip for a given audio source, representative of an IAudioEvent
        /// </summary>
        /// <param name="clip">clip to set to play</param>
        /// <param name="source">source to set the clip to</param>
        /// <param name="audioEvent">parent audio event to govern sound behavior</param>
        /// <param name="finished">true if the audio clip has finished or played more than once, false otherwise</param>
        /// <param name="mixerGroup">audio mixer group to apply (if any) </param>
        void Play(AudioClip clip, IAudioSource source, IAudioEvent audioEvent, bool finished, AudioMixerGroup mixerGroup);

        /// <summary>
        /// Adjust the source to play again with a new clip and/or event,
        /// </summary>
        /// <param name="clip">new clip</param>
        /// <param name="finished">true or false</param>
        /// <param name="mixerGroup">The mixer group for the audio.</param>
        void PlayAgain(AudioClip clip, bool finished, AudioMixerGroup mixerGroup);

        /// <summary>
        /// Register Handler to measure when given audio event has played for a given audio clip
        /// </summary>
        /// <param name="handler">handler</param>
        void RegisterPlayed(AudioEventPlayedHandler handler);

        /// <summary>
        /// Unregister Handler to measure when given audio event has played for a given audio clip
        /// </summary>
        /// <param name="handler">handler</param>
        void UnregisterPlayed(AudioEventPlayedHandler handler);
    }
    
    /// <summary>
    /// Stage indices for the intro, loop and outro sounds that an IInternalAudioEvent can pair
    /// under one parent AudioEvent. Because they are const, each value is copied into every place
    /// that uses it. Because they are internal, only this assembly can see them.
    /// </summary>
    internal static class LoopTrackIDs {
        /// <summary>
        /// Numbered from zero in playback order: intro 0, loop 1, outro 2. Renumbering changes what
        /// any stored or compared stage index means.
        /// </summary>
        public const int Intro = 0;
        /// <summary>
        /// The middle stage, between intro and outro.
        /// </summary>
        public const int Loop = 1;
        /// <summary>
        /// Outro is the highest value, 2, so three slots cover every stage.
        /// </summary>
        public const int Outro = 2;
    }
}
