// Stand-in for UnityEngine's AudioSource and AudioSettings (engine stand-in): playback position follows the frame loop's Time; no sound is made.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioSourceCurveType
    {
        CustomRolloff,
        SpatialBlend
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This follows Time.time, so it shares the frame loop's clock, including any pause or time
        /// scale; Unity's dspTime runs on the audio system's own clock.
        /// </summary>
        public static double dspTime => Time.time;
    }

    public class AudioSource : Behaviour
    {
        enum State
        {
            Stopped,
            Playing,
            Paused
        }

        AudioClip m_Clip;
        State m_State;
        double m_Offset;
        double m_AnchorTime;
        double m_EndTime = double.MaxValue;
        double m_OneShotEnd;
        float m_Pitch = 1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                m_Offset = 0;
            }
        }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                double t = Position();
                m_Pitch = value;
                Rebase(t);
            }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return m_State == State.Playing || Now < m_OneShotEnd;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                return (float)Math.Max(0, Position());
            }
            set { Rebase(value); }
        }

        static double Now => Time.time;

        public void Play()
        {
            if (m_State == State.Playing)
            {
                m_Offset = 0;
            }
            Begin(Now);
        }

        public void PlayDelayed(float delay)
        {
            m_Offset = 0;
            Begin(Now + delay);
        }

        public void SetScheduledEndTime(double time)
        {
            m_EndTime = time;
        }

        public void Stop()
        {
            m_State = State.Stopped;
            m_Offset = 0;
            m_OneShotEnd = 0;
        }

        public void Pause()
        {
            Refresh();
            if (m_State == State.Playing)
            {
                m_Offset = Math.Max(0, Position());
                m_State = State.Paused;
            }
        }

        public void UnPause()
        {
            if (m_State == State.Paused)
            {
                Begin(Now);
            }
        }

        /// <summary>
        /// Ignored here: rolloff and spatial-blend curves change nothing, whereas Unity applies
        /// them to the source's output.
        /// </summary>
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
        }

        /// <summary>
        /// The output is the clip's own samples just before the play position, scaled only by
        /// volume; pitch, spatial settings and the mixer group leave it unchanged, unlike Unity's
        /// output after the audio pipeline.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute || m_Clip == null)
            {
                return;
            }
            m_Clip.beforeRead?.Invoke();
            long end = (long)(Math.Max(0, Position()) * m_Clip.frequency);
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = m_Clip.Sample(end - samples.Length + i, channel) * volume;
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip == null ? 0f : clip.length);
        }

        void Begin(double anchor)
        {
            if (m_Clip == null)
            {
                return;
            }
            m_AnchorTime = anchor;
            m_EndTime = double.MaxValue;
            m_State = State.Playing;
        }

        double Position()
        {
            // The absolute value means a negative pitch still moves forward through the clip,
            // whereas Unity plays a negative pitch in reverse.
            return m_State == State.Playing ? m_Offset + (Now - m_AnchorTime) * Math.Abs(m_Pitch) : m_Offset;
        }

        void Rebase(double t)
        {
            m_Offset = t;
            m_AnchorTime = Now;
        }

        void Refresh()
        {
            if (m_State != State.Playing)
            {
                return;
            }
            double length = m_Clip == null ? 0 : m_Clip.length;
            double t = Position();
            if (Now >= m_EndTime || m_Clip == null || (!loop && t >= length))
            {
                m_State = State.Stopped;
                m_Offset = 0;
            }
            else if (loop && length > 0 && t >= length)
            {
                Rebase(t % length);
            }
        }
    }
}
