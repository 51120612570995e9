using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    /// <summary>
    /// Audio source that plays one clip of an audio event and tells when it is finished
    /// </summary>
    public interface IAudioSource
    {
        /// <summary>
        /// Transform the source follows while playing, null for none
        /// </summary>
        Transform TransformToFollow { get; set; }

        /// <summary>
        /// Position of the source if there is no transform to follow
        /// </summary>
        Vector3 PositionToFollow { get; set; }

        /// <summary>
        /// Play a clip of a given audio event
        /// </summary>
        /// <param name="audioEvent">audio event whose settings apply</param>
        /// <param name="clip">clip to play</param>
        /// <param name="audioMixerGroup">audio mixer group to play through (if any)</param>
        void Play(IAudioEvent audioEvent, AudioClip clip, AudioMixerGroup audioMixerGroup);

        /// <summary>
        /// Register Handler to be called when the clip has finished playing
        /// </summary>
        /// <param name="handler">handler</param>
        void RegisterPlayback(AudioSourceFinishedHandler handler);

        /// <summary>
        /// Unregister Handler to be called when the clip has finished playing
        /// </summary>
        /// <param name="handler">handler</param>
        void UnregisterPlayback(AudioSourceFinishedHandler handler);
    }
}
