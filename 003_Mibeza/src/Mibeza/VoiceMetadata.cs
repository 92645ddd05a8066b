/*
 * Collects pitch and volume samples, each stamped with a time, plus word timings, and reports
 * statistics over them either across all samples or over only the most recent ones. The sample
 * lists are created on the first add, so reads treat a null list like an empty one, reporting zero
 * values or a zero count with a log line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    [Serializable]
    public class VoiceMetadata
    {
        [Serializable]
        public struct PitchSample
        {
            public float value;
            public float time;
        }
        
        [Serializable]
        public struct VolumeSample
        {
            public float value;
            public float time;
        }

        [Serializable]
        public struct WordTiming
        {
            public string text;
            public float startTime;
            public float endTime;
        }

        public List<PitchSample> pitchTimings;
        public List<VolumeSample> volumeTimings;
        public List<WordTiming> wordTimings;

        /// <summary>
        /// Creates the list even when pitchList is empty; only values above zero are kept, all
        /// sharing the given time, so [120, 0, 130] at time 2 adds two samples.
        /// </summary>
        public void AddPitchSample(List<float> pitchList, float time)
        {
            if (pitchTimings == null)
            {
                pitchTimings = new List<PitchSample>();
            }
            
            if (pitchList.Count <= 0)
            {
                return;
            }

            foreach (var item in pitchList)
            {
                if (item > 0)
                {
                    pitchTimings.Add(new PitchSample()
                    {
                        value = item,
                        time = time
                    });
                }
            }
        }

        /// <summary>
        /// With no samples both outputs are 0 and a message is logged; otherwise all pitch values
        /// go to Utility.Math.CalculateStandardDeviation.
        /// </summary>
        public void GetPitchVariation(out float mean, out float deviation)
        {
            if (pitchTimings == null || pitchTimings.Count == 0)
            {
                Debug.Log("No pitch values to read.");
                mean = 0;
                deviation = 0;
                return;
            }
            float[] pitchValues = pitchTimings.Select(x => x.value).ToArray();

            if (pitchValues == null || pitchValues.Length == 0)
            {
                Debug.Log("No values to read. Pitch timings count " + pitchTimings.Count);
                mean = 0;
                deviation = 0;
                return;
            }
            Utility.Math.CalculateStandardDeviation(pitchValues, out mean, out deviation);
        }
        
        public void GetMovingPitchVariation(int samplesCount, out float mean, out float deviation)
        {
            if (pitchTimings == null || pitchTimings.Count == 0)
            {
                Debug.Log("No pitch values to read.");
                mean = 0;
                deviation = 0;
                return;
            }
            
            // Keeps only the last samplesCount values: 10 samples with samplesCount 4 skip 6; a
            // samplesCount above the total keeps all, and 0 or a negative count skips everything,
            // which the empty check below turns into zero outputs.
            float[] pitchValues = pitchTimings.Select(x => x.value).Skip(System.Math.Max(0,pitchTimings.Count() - samplesCount)).ToArray();

            if (pitchValues == null || pitchValues.Length == 0)
            {
                Debug.Log("No values to read. Pitch timings count " + pitchTimings.Count);
                mean = 0;
                deviation = 0;
                return;
            }
            Utility.Math.CalculateStandardDeviation(pitchValues, out mean, out deviation);
        }

        /// <summary>
        /// Count accessors report 0 for a list not yet created.
        /// </summary>
        public int GetPitchSamplesCount()
        {
            if (pitchTimings == null)
            {
                return 0;
            }
            return pitchTimings.Count;
        }

        /// <summary>
        /// The value is stored as given, with no range check or conversion.
        /// </summary>
        public void AddVolumeSample(float db, float time)
        {
            if (volumeTimings == null)
            {
                volumeTimings = new List<VolumeSample>();
            }

            volumeTimings.Add(new VolumeSample()
            {
                value = db,
                time = time
            });
        }

        /// <summary>
        /// Arithmetic mean of every stored value; 0 with a log message when there are none.
        /// </summary>
        public float GetAverageVolume()
        {
            if (volumeTimings == null || volumeTimings.Count == 0)
            {
                Debug.Log("No volume values to read.");
                return 0;
            }

            float mean = 0;
            foreach (var volumeSample in volumeTimings)
            {
                mean += volumeSample.value;
            }

            return mean / volumeTimings.Count();
        }

        public int GetVolumeSamplesCount()
        {
            if (volumeTimings == null)
            {
                return 0;
            }
            return volumeTimings.Count;
        }

        public float GetMovingAverageVolume(int samplesCount)
        {
            if (volumeTimings == null || volumeTimings.Count == 0)
            {
                Debug.Log("No volume values to read.");
                return 0;
            }
            
            float mean = 0;
            // The start index clamps at 0, so a samplesCount above the total averages every
            // sample; e.g. 5 samples with samplesCount 3 start at index 2 and divide by 3.
            int startIndex = System.Math.Max(0, volumeTimings.Count - samplesCount);
            for (int i = startIndex; i < volumeTimings.Count; i++)
            {
                var value = volumeTimings[i];
                mean += value.value;
            }

            return mean / (volumeTimings.Count - startIndex);
        }
    }
}
