// Stand-in for Unity's audio components in UnityEngine (AudioClip, AudioSource, AudioListener).
// No sound is made: a source keeps its settings, and after Play it counts as playing until its clip's
// length has passed (unscaled time), or until Stop when it loops.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        /// <summary>Seconds; set by whoever provides the clip (no audio files are read).</summary>
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_StartTime;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || clip == null) return false;
                if (loop) return true;
                float elapsed = (Time.unscaledTime - m_StartTime) * Math.Max(Math.Abs(pitch), 1e-6f);
                return elapsed < clip.length;
            }
        }

        public void Play()
        {
            // Unity warns when a disabled source plays; here it just stays stopped.
            m_Playing = clip != null && isActiveAndEnabled;
            m_StartTime = Time.unscaledTime;
        }

        public void Stop() => m_Playing = false;
    }
}
