using System;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Core.Audio
{
    /// <summary>
    /// Service that plays audio events, 
    /// either by their type (from the loaded audio data) or by the event itself
    /// </summary>
    public interface IAudioService : IDisposable
    {
        /// <summary>
        /// The listener that hears every audio source of the game
        /// </summary>
        AudioListener AudioListener { get; }

        /// <summary>
        /// Music, VO and sound effect volumes held by the user settings, in percent
        /// </summary>
        AudioSettingsData AudioVolumes { get; }

        /// <summary>
        /// Load the audio events from the audio asset bundle
        /// </summary>
        void LoadAudioData();

        /// <summary>
        /// Play the loaded audio event of a given type at a given position
        /// </summary>
        /// <param name="audioEventType">type of the audio event to play</param>
        /// <param name="position">position to play the sound at</param>
        /// <param name="isLocalPlayer">true to play through the event's local player output</param>
        /// <returns>id of the playing event, negative if it could not be played</returns>
        int Play(AudioEventType audioEventType, Vector3 position, bool isLocalPlayer = false);

        /// <summary>
        /// Play the loaded audio event of a given type, following a transform (if any)
        /// </summary>
        /// <param name="audioEventType">type of the audio event to play</param>
        /// <param name="parent">transform the sound follows, null for none</param>
        /// <param name="isLocalPlayer">true to play through the event's local player output</param>
        /// <returns>id of the playing event, negative if it could not be played</returns>
        int Play(AudioEventType audioEventType, Transform parent = null, bool isLocalPlayer = false);

        /// <summary>
        /// Play an audio event, following a transform (if any)
        /// </summary>
        /// <param name="audioEvent">audio event to play</param>
        /// <param name="parent">transform the sound follows, null for none</param>
        /// <param name="isLocalPlayer">true to play through the event's local player output</param>
        /// <returns>id of the playing event, negative if it could not be played</returns>
        int Play(IAudioEvent audioEvent, Transform parent = null, bool isLocalPlayer = false);

        /// <summary>
        /// Play an audio event at a given position
        /// </summary>
        /// <param name="audioEvent">audio event to play</param>
        /// <param name="position">position to play the sound at</param>
        /// <param name="isLocalPlayer">true to play through the event's local player output</param>
        /// <returns>id of the playing event, negative if it could not be played</returns>
        int Play(IAudioEvent audioEvent, Vector3 position, bool isLocalPlayer = false);

        /// <summary>
        /// Stop a playing event by the id that Play returned
        /// </summary>
        /// <param name="hash">id of the playing event</param>
        void Stop(int hash);

        /// <summary>
        /// Stop every playing event of the same type as the given audio event
        /// </summary>
        /// <param name="audioEvent">audio event to stop</param>
        void StopAll(AudioEvent audioEvent);

        /// <summary>
        /// Set the music volume and keep it in the user settings
        /// </summary>
        /// <param name="percentage">volume from 0 to 100</param>
        void SetMusicVolume(float percentage);

        /// <summary>
        /// Set the VO volume and keep it in the user settings
        /// </summary>
        /// <param name="percentage">volume from 0 to 100</param>
        void SetVOVolume(float percentage);

        /// <summary>
        /// Set the sound effect volume and keep it in the user settings
        /// </summary>
        /// <param name="percentage">volume from 0 to 100</param>
        void SetSoundEffectVolume(float percentage);
    }
}
