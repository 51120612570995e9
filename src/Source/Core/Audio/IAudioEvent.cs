using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.Audio
{
    /// <summary>
    /// Data of a sound: its clips, how they are played, and the mixer outputs they go through
    /// </summary>
    public interface IAudioEvent
    {
        /// <summary>
        /// Type used to find the event by
        /// </summary>
        AudioEventType EventType { get; }

        /// <summary>
        /// How the clips are played (loop, random, sequence...)
        /// </summary>
        AudioModeType ModeType { get; }

        /// <summary>
        /// True if the clips are played over and over
        /// </summary>
        bool Loop { get; }

        /// <summary>
        /// Name of the audio mixer group to play through
        /// </summary>
        string Output { get; }

        /// <summary>
        /// Name of the audio mixer group to play through for the local player
        /// </summary>
        string LocalOutput { get; }

        /// <summary>
        /// Settings applied to the audio source that plays a clip
        /// </summary>
        AudioSourceParams AudioSourceParams { get; }

        /// <summary>
        /// Clips of the event
        /// </summary>
        List<AudioClip> Clips { get; }

        /// <summary>
        /// Most audio sources that may play the event at once
        /// </summary>
        int MaxSources { get; }
    }
}
