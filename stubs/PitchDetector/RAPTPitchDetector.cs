// Stand-in for the PitchDetector library's RAPTPitchDetector: a real frame-by-frame pitch tracker (YIN difference function) returning Hz, 0 for unvoiced frames.
using System;
using System.Collections.Generic;

namespace PitchDetector
{
    public class RAPTPitchDetector
    {
        const float FrameStepSeconds = 0.01f;
        const float VoicingThreshold = 0.2f;
        const float SilenceRms = 0.001f;

        readonly float minHz;
        readonly float maxHz;
        float sampleRate;
        readonly List<float> pending = new List<float>();

        public RAPTPitchDetector(float sampleRate, float minHz, float maxHz)
        {
            this.sampleRate = sampleRate;
            this.minHz = minHz;
            this.maxHz = maxHz;
        }

        /// <summary>
        /// Pitch of every 10 ms frame of the whole buffer in Hz (0 where unvoiced); dB gets the
        /// buffer's RMS level in decibels (-80 for silence).
        /// </summary>
        public List<float> getPitch(float[] samples, ref float dB, float sampleRate)
        {
            pending.Clear();
            int length = samples.Length;
            return getPitch(samples, 0, ref length, ref dB, sampleRate, true, true);
        }

        /// <summary>
        /// Streaming form: samples[offset..offset+length) are added to what earlier calls left
        /// over, every complete frame (two periods of minHz) is analysed, one every 10 ms, and the
        /// rest is kept for the next call. With last the rest is dropped (a buffer shorter than
        /// one frame is analysed zero padded). length returns the
        /// number of samples analysed; dB the level of the given samples when getDb is set.
        /// </summary>
        public List<float> getPitch(float[] samples, int offset, ref int length, ref float dB, float sampleRate, bool getDb, bool last)
        {
            this.sampleRate = sampleRate;
            int count = Math.Max(0, Math.Min(length, samples.Length - offset));
            if (getDb)
            {
                dB = Decibels(samples, offset, count);
            }
            for (int i = 0; i < count; i++)
            {
                pending.Add(samples[offset + i]);
            }

            int maxLag = Math.Max(2, (int)Math.Ceiling(sampleRate / minHz));
            int minLag = Math.Max(1, (int)Math.Floor(sampleRate / maxHz));
            int frame = maxLag * 2;
            int hop = Math.Max(1, (int)(sampleRate * FrameStepSeconds));
            var pitches = new List<float>();
            int start = 0;
            while (start + frame <= pending.Count || (last && pitches.Count == 0 && start < pending.Count))
            {
                pitches.Add(FramePitch(start, frame, minLag, maxLag));
                start += hop;
            }
            int used = Math.Min(start, pending.Count);
            pending.RemoveRange(0, last ? pending.Count : used);
            length = used;
            return pitches;
        }

        float At(int i) => i < pending.Count ? pending[i] : 0f;

        float FramePitch(int start, int frame, int minLag, int maxLag)
        {
            int window = frame - maxLag;
            double energy = 0;
            for (int j = 0; j < window; j++)
            {
                float x = At(start + j);
                energy += x * x;
            }
            if (Math.Sqrt(energy / window) < SilenceRms)
            {
                return 0f;
            }

            // Cumulative mean normalised difference (YIN) for lags 1..maxLag.
            var d = new double[maxLag + 2];
            double running = 0;
            d[0] = 1;
            for (int tau = 1; tau <= maxLag + 1; tau++)
            {
                double sum = 0;
                for (int j = 0; j < window; j++)
                {
                    double diff = At(start + j) - At(start + j + tau);
                    sum += diff * diff;
                }
                running += sum;
                d[tau] = running > 0 ? sum * tau / running : 1;
            }

            int best = -1;
            for (int tau = minLag; tau <= maxLag; tau++)
            {
                if (d[tau] < VoicingThreshold)
                {
                    while (tau + 1 <= maxLag && d[tau + 1] < d[tau])
                    {
                        tau++;
                    }
                    best = tau;
                    break;
                }
            }
            if (best < 0)
            {
                return 0f;
            }

            double a = d[best - 1], b = d[best], c = d[best + 1];
            double denominator = a - 2 * b + c;
            double shift = denominator != 0 ? 0.5 * (a - c) / denominator : 0;
            if (Math.Abs(shift) > 1)
            {
                shift = 0;
            }
            float pitch = (float)(sampleRate / (best + shift));
            return pitch >= minHz && pitch <= maxHz ? pitch : 0f;
        }

        static float Decibels(float[] samples, int offset, int count)
        {
            double sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += samples[offset + i] * samples[offset + i];
            }
            double rms = count > 0 ? Math.Sqrt(sum / count) : 0;
            return rms > 0.0001 ? (float)(20 * Math.Log10(rms)) : -80f;
        }
    }

    public static class RAPTPitchDetectorExtensions
    {
        /// <summary>
        /// Turns the pitches in Hz into MIDI note numbers in place (440 Hz = 69); unvoiced (0)
        /// entries have no note and are removed.
        /// </summary>
        public static void HerzToMidi(this List<float> pitches)
        {
            pitches.RemoveAll(p => p <= 0);
            for (int i = 0; i < pitches.Count; i++)
            {
                pitches[i] = 69f + 12f * (float)Math.Log(pitches[i] / 440.0, 2);
            }
        }
    }
}
