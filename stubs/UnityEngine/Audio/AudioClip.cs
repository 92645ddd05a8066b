// Stand-in for UnityEngine's AudioClip (engine stand-in): real float sample data, read and written with wrap-around.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];

        AudioClip()
        {
        }

        // Stand-in only: set by Microphone so a recording clip is filled up to the frame loop's time before it is read.
        internal Action beforeRead;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // A length of zero is accepted in this stub; Unity refuses to create a clip with zero
            // samples.
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: channels and frequency must be positive, length not negative");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.m_Data = new float[(long)lengthSamples * channels];
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            beforeRead?.Invoke();
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            long start = Mod((long)offsetSamples * channels, m_Data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            long start = Mod((long)offsetSamples * channels, m_Data.Length);
            int count = Math.Min(data.Length, m_Data.Length);
            for (int i = 0; i < count; i++)
            {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }

        // Stand-in only: one sample (frame index, channel) for AudioSource's output, zero outside the clip.
        internal float Sample(long frame, int channel)
        {
            if (frame < 0 || frame >= samples || channels == 0)
            {
                return 0f;
            }
            return m_Data[frame * channels + Math.Min(channel, channels - 1)];
        }

        static long Mod(long a, long n)
        {
            long r = a % n;
            return r < 0 ? r + n : r;
        }
    }
}
