// Stand-in for the PitchDetector library's MicrophonePitchDetector: records the microphone and reports the pitches of what it hears with their times.
using System.Collections.Generic;
using UnityEngine;

namespace PitchDetector
{
    public class MicrophonePitchDetector : MonoBehaviour
    {
        public delegate void OnPitchDetected(List<float> pitchList, List<float> times, float db);

        public delegate void SimpleEventHandler();

        public event OnPitchDetected onPitchDetected;
        public event SimpleEventHandler onMicOn, onMicOff;

        [SerializeField] private int micSampleRate = 16000;
        [SerializeField] private int bufferSeconds = 10;

        private RAPTPitchDetector detector;
        private AudioClip clip;
        private int readPosition;
        private long samplesAnalysed;
        private float startTime;

        public float RecordingTime => Time.time - startTime;

        public bool Record
        {
            get { return clip != null; }
            set
            {
                if (value && clip == null)
                {
                    MicOn();
                }
                else if (!value && clip != null)
                {
                    MicOff();
                }
            }
        }

        public void ToggleRecord()
        {
            Record = !Record;
        }

        private void MicOn()
        {
            detector = new RAPTPitchDetector(micSampleRate, 50, 800);
            clip = Microphone.Start(null, true, bufferSeconds, micSampleRate);
            readPosition = 0;
            samplesAnalysed = 0;
            startTime = Time.time;
            onMicOn?.Invoke();
        }

        private void MicOff()
        {
            ReadNewSamples(true);
            Microphone.End(null);
            clip = null;
            onMicOff?.Invoke();
        }

        private void Update()
        {
            if (clip != null)
            {
                ReadNewSamples(false);
            }
        }

        private void ReadNewSamples(bool last)
        {
            int position = Microphone.GetPosition(null);
            int count = (position - readPosition + clip.samples) % clip.samples;
            if (count == 0 && !last)
            {
                return;
            }
            var samples = new float[count];
            var all = new float[clip.samples];
            clip.GetData(all, 0);
            for (int i = 0; i < count; i++)
            {
                samples[i] = all[(readPosition + i) % clip.samples];
            }
            readPosition = position;

            float db = 0;
            int length = count;
            List<float> pitches = detector.getPitch(samples, 0, ref length, ref db, micSampleRate, true, last);
            var times = new List<float>();
            for (int i = 0; i < pitches.Count; i++)
            {
                times.Add((samplesAnalysed + length * (float)i / pitches.Count) / micSampleRate);
            }
            samplesAnalysed += length;
            onPitchDetected?.Invoke(pitches, times, db);
        }
    }
}
