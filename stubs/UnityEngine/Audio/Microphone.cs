// Stand-in for UnityEngine's Microphone (engine stand-in): one device whose recording fills at the frame loop's pace from the WAV given to Play or named by MIBEZA_MICROPHONE_WAV, silence without it.
using System;

namespace UnityEngine
{
    public static class Microphone
    {
        const string DeviceName = "Stand-in Microphone";

        static AudioClip s_Clip;
        static float[] s_Source;
        static bool s_Loop;
        static bool s_Recording;
        static double s_StartTime;
        static long s_Written;
        static long s_Offset;
        static string s_Pending;

        /// <summary>
        /// There is always one fixed device, and the deviceName arguments below are never read;
        /// Unity records from the device that is named.
        /// </summary>
        public static string[] devices => new[] { DeviceName };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            End(deviceName);
            s_Clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec * frequency), 1, frequency, false);
            s_Clip.beforeRead = Pump;
            s_Source = Load(s_Pending ?? Environment.GetEnvironmentVariable("MIBEZA_MICROPHONE_WAV"), frequency);
            s_Pending = null;
            s_Offset = 0;
            s_Loop = loop;
            s_StartTime = Time.time;
            s_Written = 0;
            s_Recording = true;
            return s_Clip;
        }

        // Stand-in only: the WAV is spoken from the frame loop's current time, into the running recording, else from the start of the next one.
        public static void Play(string wavPath)
        {
            Pump();
            if (!s_Recording)
            {
                s_Pending = wavPath;
                return;
            }
            s_Source = Load(wavPath, s_Clip.frequency);
            s_Offset = s_Written;
        }

        public static void End(string deviceName)
        {
            Pump();
            s_Recording = false;
        }

        public static bool IsRecording(string deviceName)
        {
            Pump();
            return s_Recording;
        }

        public static int GetPosition(string deviceName)
        {
            Pump();
            if (!s_Recording)
            {
                return 0;
            }
            return (int)(s_Written % s_Clip.samples);
        }

        static void Pump()
        {
            if (!s_Recording)
            {
                return;
            }
            int length = s_Clip.samples;
            // The recording keeps pace with Time.time rather than wall-clock time, so pausing or
            // scaling the frame loop's clock changes how much is recorded; a real microphone fills
            // in real time.
            long total = (long)((Time.time - s_StartTime) * s_Clip.frequency);
            if (!s_Loop && total >= length)
            {
                total = length;
                s_Recording = false;
            }
            long from = Math.Max(s_Written, total - length);
            if (total > from)
            {
                float[] chunk = new float[total - from];
                for (long i = from; i < total; i++)
                {
                    long at = i - s_Offset;
                    chunk[i - from] = at >= 0 && at < s_Source.Length ? s_Source[at] : 0f;
                }
                s_Clip.SetData(chunk, (int)(from % length));
            }
            s_Written = total;
        }

        static float[] Load(string path, int frequency)
        {
            AudioClip wav = string.IsNullOrEmpty(path) ? null : Wav.Load(path);
            if (wav == null || wav.samples == 0)
            {
                return new float[0];
            }
            float[] data = new float[wav.samples * wav.channels];
            wav.GetData(data, 0);
            double step = wav.frequency / (double)frequency;
            float[] mono = new float[(long)(wav.samples / step)];
            for (int i = 0; i < mono.Length; i++)
            {
                double at = i * step;
                long a = (long)at;
                long b = Math.Min(a + 1, wav.samples - 1);
                double f = at - a;
                float sum = 0f;
                for (int c = 0; c < wav.channels; c++)
                {
                    sum += (float)(data[a * wav.channels + c] * (1 - f) + data[b * wav.channels + c] * f);
                }
                mono[i] = sum / wav.channels;
            }
            return mono;
        }
    }
}
