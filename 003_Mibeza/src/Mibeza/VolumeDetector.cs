/*
 * Singleton that measures audio level each Update or FixedUpdate, from an assigned AudioSource or
 * from the BSMicrophone recording. It stores the RMS or the peak of one sample window in
 * CurrentValue. onSilenceStart fires once the level stays under the threshold for a second, and
 * onSilenceEnd fires on the first louder reading after that. When no source is active, the level
 * and the silence state reset.
 */
using System;
using System.Linq;
using Mibeza.Utility;
using UnityEngine;
using Math = Mibeza.Utility.Math;
using Input = UnityEngine.Input;

namespace Mibeza
{
    public class VolumeDetector : Singleton<VolumeDetector>
    {
        public enum UpdateRate
        {
            FixedUpdate,
            Update
        }

        public enum DetectionType
        {
            Peak,
            RMS
        }

        [SerializeField] private UpdateRate updateRate = UpdateRate.Update;
        [SerializeField] private DetectionType detectionType = DetectionType.RMS;

        [SerializeField, Tooltip("Leave this blank to listen to microphone instead")] private AudioSource audioSource;
        [SerializeField, Range(0, 1)] private float silenceDetectionThreshold = 0.04f;
        public float CurrentValue { get; private set; }

        public Action onSilenceEnd;
        public Action onSilenceStart;
        private float[] sampleBuffer;

        [ReadOnly] public float silenceTimer = 0;
        private const float SilenceStartTimeTrigger = 1;
        [ReadOnly] public bool silenceTriggered;
        private const float TargetFrameRate = 60;

        private int numSamplesPerFrame;
        private const int MaxSampleSize = 320;

        public AudioSource Source
        {
            get => audioSource;
            set => audioSource = value;
        }

        public int SampleWindowSize => numSamplesPerFrame;

        private void Start()
        {
            // Without a BSMicrophone instance Start stops here, and the sample buffer is never
            // allocated.
            if (Singleton<BSMicrophone>.Instance == null)
            {
                Debug.LogError("No microphone instance available");
                return;
            }

            // How many Samples will fit into how many 1/60ths of a second?
            var fullSampleSize =
                Mathf.CeilToInt((updateRate == UpdateRate.FixedUpdate ? Time.fixedDeltaTime : TargetFrameRate) * 16000);

            // Cap out at 320 which is 1/50 of a second
            numSamplesPerFrame = Math.HighestPowerof2(Mathf.Min(MaxSampleSize, fullSampleSize));

            // In Update mode, 60 × 16000 is far above the cap, so the window is based on 320. With
            // a 0.02 s fixed step, 0.02 × 16000 is also 320. The buffer takes whatever power of
            // two Math.HighestPowerof2 gives for that.
            sampleBuffer = new float[numSamplesPerFrame];
        }

        /// <summary>
        /// Whether the Volume Detector is listening to
        /// either the set audio source or the microphone (when no source is set)
        /// </summary>
        private bool IsSourceActive()
        {
            // A playing assigned source counts as active; otherwise the microphone's recording
            // state decides.
            if (audioSource && audioSource.isPlaying)
                return true;
            else
                return Singleton<BSMicrophone>.Instance.IsRecording();
        }

        /// <summary>
        /// Any assigned audioSource is read here, even when IsSourceActive passed only because the
        /// microphone is recording.
        /// </summary>
        private float[] GetSampleFromSource()
        {
            // Is the current paradigm microphone + speech?
            if (audioSource)
                audioSource.GetOutputData(sampleBuffer, 0);
            else if (Singleton<BSMicrophone>.Instance.IsRecording())
            {
                // If recording is reported but there is no clip and the speechControl config is
                // on, the microphone is restarted and the first SpeechButtonController found is
                // reactivated.
                if (Singleton<BSMicrophone>.Instance.RecordingClip == null
                    && ConfigManager.GetBool("speechControl"))
                {
                    //this is needed to restart mic when it stops working due to windows wifi issue
                    Singleton<BSMicrophone>.Instance.Restart();
                    FindObjectOfType<SpeechButtonController>().ActivateSpeechController();
                }
                // The read starts MaxSampleSize (320) samples before the record position, clamped
                // at 0, and fills the whole buffer: position 1000 reads from 680.
                if (Singleton<BSMicrophone>.Instance.RecordingClip != null)
                    Singleton<BSMicrophone>.Instance.RecordingClip.GetData(sampleBuffer,
                        Mathf.Max(0, Singleton<BSMicrophone>.Instance.GetPosition() - MaxSampleSize));
            }

            return sampleBuffer;
        }

        private void CheckSilenceTrigger()
        {
            if (CurrentValue < silenceDetectionThreshold)
            {
                silenceTimer += Time.deltaTime;

                // Silence fires once. At 60 fps, about 60 quiet frames push the timer past 1 s,
                // onSilenceStart runs, and later quiet frames return here.
                if (silenceTimer < SilenceStartTimeTrigger || silenceTriggered)
                    return;

                //start silence
                silenceTriggered = true;

                onSilenceStart?.Invoke();
            }
            else
            {
                // Any sound restarts the count, so short gaps do not add up.
                silenceTimer = 0;
                // onSilenceEnd is raised only after a silence start has fired.
                if (!silenceTriggered)
                    return;

                onSilenceEnd?.Invoke();
                silenceTriggered = false;
            }
        }

        private void UpdateVolume()
        {
            if (!IsSourceActive())
            {
                // An inactive source clears the silence state without raising onSilenceEnd, even
                // if silence had been triggered.
                CurrentValue = 0;
                silenceTriggered = false;
                silenceTimer = 0;
                return;
            }

            var sampleData = GetSampleFromSource();

            // With empty data, CurrentValue keeps its last value, but the silence check still
            // runs.
            if (sampleData != null && sampleData.Length != 0)
                CurrentValue = detectionType == DetectionType.RMS ? Math.RootMeanSquare(sampleData) : Math.Max(sampleData);

            CheckSilenceTrigger();
        }

        private void FixedUpdate()
        {
            // Only the selected loop calls UpdateVolume, so in FixedUpdate mode the Time.deltaTime
            // added to the silence timer is the fixed step.
            if (updateRate == UpdateRate.FixedUpdate)
                UpdateVolume();
        }

        private void Update()
        {
            if (updateRate == UpdateRate.Update)
                UpdateVolume();
        }
    }
}
