// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerGroup). No mixer asset is loaded:
// a mixer takes every group and exposed parameter asked for as present, and keeps the values set.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();

        /// <summary>Sets an exposed parameter; true when it was set.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            m_Parameters[name] = value;
            return true;
        }

        /// <summary>Reads an exposed parameter; false when it was never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return !string.IsNullOrEmpty(name) && m_Parameters.TryGetValue(name, out value);
        }

        /// <summary>The groups whose path matches subPath: here the one group of that name.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (string.IsNullOrEmpty(subPath)) return new AudioMixerGroup[0];
            if (!m_Groups.TryGetValue(subPath, out AudioMixerGroup group))
                m_Groups[subPath] = group = new AudioMixerGroup { name = subPath };
            return new[] { group };
        }
    }
}
