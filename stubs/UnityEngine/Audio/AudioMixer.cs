// Stand-in for UnityEngine.Audio's mixer types (engine stand-in): exposed parameters are kept; every mixer has its Master group.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// SetFloat stores any name and returns true, unlike Unity, which returns false for a parameter
    /// the mixer does not expose.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        AudioMixerGroup m_Master;

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Values.TryGetValue(name, out value);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (m_Master == null)
            {
                m_Master = new AudioMixerGroup { name = "Master" };
            }
            return string.IsNullOrEmpty(subPath) || "Master".Contains(subPath) ? new[] { m_Master } : new AudioMixerGroup[0];
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return null;
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
