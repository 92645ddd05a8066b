/*
 * Wraps Unity's Microphone API in a singleton shared by several users. StartMicrophone and End
 * keep a listener count, and recording stops only when the last listener ends. While a clip is
 * recording, Update measures loudness each frame from the latest samples, keeps a rolling average,
 * and advances the listening, speaking and silence timers from it. Permission state is refreshed
 * separately through the HasPermission coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Utility
{
    public class BSMicrophone : Singleton<BSMicrophone>
    {
        /// <summary>
        /// Holds the most recent per-frame peak levels, at most NUM_VOLUME_SAMPLES of them, for the
        /// running average.
        /// </summary>
        Queue<float> volumeSamples = new Queue<float>();

        int listenersCount = 0;

        public enum PermissionStates
        {
            GRANTED,
            PROMPT,
            DENIED
        }

        /// <summary>
        /// Passed to every Microphone call, where a null or empty name selects the platform's
        /// default device.
        /// </summary>
        public string Device
        { get; set; }

        public const bool LOOP = true;
        public const int LENGTH_SEC = 2; // Needs to be 2 for decent split of AZ/EL
        public const int FREQUENCY = 16000;

        AudioClip recordingClip;

        [HideInInspector]
        public PermissionStates PermissionState = PermissionStates.PROMPT;

        public AudioClip RecordingClip { get { return recordingClip; } }

        float[] sampleBuffer; // This is a rolling array that we continuously maintain when microphone is recording
        const int SAMPLE_WINDOW = 400; // 25ms samples for 16k output 
        float peakMicLevel;
        float averageMicLevel;
        const float AMPLIFIER = 200f; // Amplifies loudness for easier testing and visualisation
        const int NUM_VOLUME_SAMPLES = 64;

        public float PeakMicLevel { get { return peakMicLevel; } }
        public float AverageMicLevel { get { return averageMicLevel; } }

        const float LEVEL_THRESHOLD = 0.1f;

        public bool NoSignalDetected { get => averageMicLevel < LEVEL_THRESHOLD; }

        bool microphoneAccessError = false;

        public float TimeListening { get; private set; } // Time after microphone open
        public float TimeSpeaking { get; private set; } // Time after initial speaking
        float silenceCounter = 0;

        void Update()
        {
            if (recordingClip)
            {
                CalculateMicLevel(recordingClip);
            }

            UpdateTimers();
        }

        public AudioClip StartMicrophone(bool forceStart = false)
        {
            // Every call counts a listener, even when recording is already running, so each call
            // needs a matching End.
            listenersCount++;
            if (IsRecording())
            {
                return recordingClip;
            }
            // Raised before Microphone.Start, so subscribers hear of the start even if recording
            // then fails. HasMicrophoneAccessError reports that failure.
            OnRecordingStateChange?.Invoke(true);

            recordingClip = Microphone.Start(Device, LOOP, LENGTH_SEC, FREQUENCY);
            microphoneAccessError = !IsRecording();
            BSLogger.Log($"Microphone started recording on device {Device}.");
            return recordingClip;
        }

        public int GetPosition()
        {
            return Microphone.GetPosition(Device);
        }

        public bool IsRecording()
        {
            return Microphone.IsRecording(Device);
        }

        public event System.Action<bool> OnRecordingStateChange;

        public void End()
        {
            // Example: two StartMicrophone calls then one End leave the count at 1, so the device
            // keeps recording and only an error is logged.
            listenersCount--;
            if (listenersCount > 0)
            {
                Debug.LogError($"Removed 1 microphone listeners. There are still {listenersCount} more mic listeners, therefore the microphone will continue recording.");
                return;
            }

            Microphone.End(Device);
            OnRecordingStateChange?.Invoke(false);
            BSLogger.Log($"Microphone stopped recording.");
        }

        public void Restart()
        {
            // While other listeners are still counted, End returns early and StartMicrophone then
            // finds the device recording and returns the existing clip, so nothing restarts.
            End();
            StartMicrophone();
        }

        public string[] GetDevices()
        {
            return Microphone.devices;
        }

        public void AskUserPermission()
        {
            Application.RequestUserAuthorization(UserAuthorization.Microphone);
        }

        public IEnumerator HasPermission()
        {
            // Waits one frame before reading authorization. It must be run with StartCoroutine,
            // and PermissionState keeps its old value until then.
            yield return null;
            PermissionState = Application.HasUserAuthorization(UserAuthorization.Microphone) ? PermissionStates.GRANTED : PermissionStates.DENIED;
        }

        public bool HasMicrophoneAccessError() { return microphoneAccessError; }

        void CalculateMicLevel(AudioClip recording)
        {
            // Reset every frame, so the peak reflects only the current 400-sample window.
            peakMicLevel = 0.0f;
            if (!IsRecording() || recording == null)
            {
                return;
            }

            if (sampleBuffer == null || sampleBuffer.Length == 0)
            {
                sampleBuffer = new float[SAMPLE_WINDOW];
            }

            // The window ends at the current record position in the looping clip. Just after that
            // position wraps to near zero, the frame is skipped rather than reading across the
            // wrap.
            int writePosition = GetPosition() - SAMPLE_WINDOW;
            if (writePosition < 0)
                return;

            recording.GetData(sampleBuffer, writePosition);

            for (int i = 0; i < SAMPLE_WINDOW; ++i)
            {
                // Squaring then amplifying means a sample of 0.1 gives 0.01 * 200 = 2, and the 0.1
                // silence threshold corresponds to an amplitude near 0.022.
                var amplifiedMicStrength = sampleBuffer[i] * sampleBuffer[i] * AMPLIFIER;
                if (peakMicLevel < amplifiedMicStrength)
                {
                    peakMicLevel = amplifiedMicStrength;
                }
            }

            volumeSamples.Enqueue(peakMicLevel);
            while (volumeSamples.Count > NUM_VOLUME_SAMPLES)
            {
                volumeSamples.Dequeue();
            }

            // The average updates only once 64 peaks are queued. Until then it keeps its previous
            // value, 0 at start, so NoSignalDetected stays true.
            if (volumeSamples.Count == NUM_VOLUME_SAMPLES)
            {
                averageMicLevel = 0.0f;
                foreach (var value in volumeSamples)
                {
                    averageMicLevel += value;
                }
                averageMicLevel /= volumeSamples.Count;
            }
        }

        public float SilenceCounter => silenceCounter;

        void UpdateTimers()
        {
            if (IsRecording())
            {
                TimeListening += Time.deltaTime;
                if (NoSignalDetected)
                {
                    silenceCounter += Time.deltaTime;
                    // Speaking time keeps accruing for the first 0.5 s of silence, so short pauses
                    // between words still count as speaking.
                    if (silenceCounter < 0.5f)
                    {
                        TimeSpeaking += Time.deltaTime;
                    }
                }
                else
                {
                    silenceCounter = 0;
                    TimeSpeaking += Time.deltaTime;
                }
            }
        }
    }
}
