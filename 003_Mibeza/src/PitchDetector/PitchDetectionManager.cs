/*
 * Connects microphone on/off requests to a speech recognition manager and turns sample blocks into
 * pitch lists for subscribers. Setting Record runs MicOn or MicOff. These start or stop listening,
 * raise onMicOn or onMicOff, and on start note the time that RecordingTime counts from.
 * GetPitchInfoFromSample passes each block to a lazily built RAPT detector and raises
 * onPitchDetected with the pitches, the sample length reported back, and a decibel value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PitchDetector
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PitchDetectionManager : MonoBehaviour
    {
        public delegate void OnPitchDetected(List<float> pitchList, int samples, float db);

        public delegate void SimpleEventHandler();

        public event OnPitchDetected onPitchDetected;
        public event SimpleEventHandler onMicOn, onMicOff;
        [SerializeField] private AzureSpeechRecognitionManager newSpeechRecognitionManager;
        private RAPTPitchDetector pitchDetector;

        /// <summary>
        /// Built on first use from micSampleRate and the 50 and 800 arguments, then kept for every
        /// later call.
        /// </summary>
        private RAPTPitchDetector Detector
        {
            get
            {
                if (pitchDetector == null)
                {
                    pitchDetector = new RAPTPitchDetector(micSampleRate, 50, 800);
                }

                return pitchDetector;
            }
        }

        public float RecordingTime
        {
            // Seconds since the last MicOn; before any MicOn, startTime is 0, so this equals
            // Time.time.
            get { return Time.time - startTime; }
        }

        /// <summary>
        /// A serializable record of one time, pitch and decibel reading.
        /// </summary>
        [System.Serializable]
        public class Results
        {
            public float time, pitch, db;

            public Results(float time, float pitch, float db)
            {
                this.time = time;
                this.pitch = pitch;
                this.db = db;
            }
        }

        private int micSampleRate = 22050;
        private float startTime;

        private void MicOn()
        {
            newSpeechRecognitionManager.StartListening();
            onMicOn?.Invoke();
            startTime = Time.time;
        }

        private void MicOff()
        {
            newSpeechRecognitionManager.StopListening();
            onMicOff?.Invoke();
        }

        public void GetPitchInfoFromSample(float[] samples, bool last)
        {
            float dB = 0;
            int sampleRate = 0;
            int sampleLength = samples.Length;
            // sampleLength and dB go in by ref, so subscribers receive whatever values the
            // detector leaves in them.
            List<float> pitchList = Detector.getPitch(samples, 0, ref sampleLength, ref dB, micSampleRate, true, last);
            onPitchDetected?.Invoke(pitchList, sampleLength, dB);
        }

        public bool Record
        {
            // Reads Unity's state for the default microphone, not whether MicOn was called.
            // ToggleRecord therefore flips based on that device state.
            get { return Microphone.IsRecording(null); }
            set
            {
                if (value)
                    MicOn();
                else if (!value)
                    MicOff();
            }
        }

        public void ToggleRecord()
        {
            Record = !Record;
        }
#pragma warning disable 618
        /// <summary>
        /// Restarts the demo by loading the active scene again by its name.
        /// </summary>
        public void ReloadDemo() => UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
