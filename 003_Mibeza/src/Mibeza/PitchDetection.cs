using System;
using System.Collections.Generic;
using Mibeza.Utility;
using PitchDetector;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Tracks the pitch of the shared microphone while tracking is running. Every frame the
    /// samples recorded since the last frame are analysed and onPitchDetected reports their
    /// pitches in Hz (0 where unvoiced) and their level in dB. It only listens: the microphone is
    /// opened by whoever records (BSMicrophone.StartMicrophone).
    /// </summary>
    public class PitchDetection : MonoBehaviour, ITracker
    {
        public event Action<List<float>, float> onPitchDetected;

        private RAPTPitchDetector detector;
        private bool tracking;
        private bool paused;
        private int readPosition = -1;

        public void StartTracking()
        {
            detector = new RAPTPitchDetector(BSMicrophone.FREQUENCY, 50, 800);
            readPosition = -1;
            tracking = true;
            paused = false;
        }

        public void PauseTracking()
        {
            paused = true;
        }

        /// <summary>
        /// What was recorded during the pause is skipped.
        /// </summary>
        public void ResumeTracking()
        {
            readPosition = -1;
            paused = false;
        }

        public void StopTracking()
        {
            tracking = false;
            paused = false;
        }

        private void Update()
        {
            if (!tracking || paused)
            {
                return;
            }

            var microphone = Singleton<BSMicrophone>.Instance;
            if (microphone == null || !microphone.IsRecording() || microphone.RecordingClip == null)
            {
                readPosition = -1;
                return;
            }

            var clip = microphone.RecordingClip;
            int position = microphone.GetPosition();
            if (readPosition < 0)
            {
                readPosition = position;
                return;
            }

            int count = (position - readPosition + clip.samples) % clip.samples;
            if (count == 0)
            {
                return;
            }

            // The microphone clip loops, so reading past its end wraps round to its start.
            var samples = new float[count];
            clip.GetData(samples, readPosition);
            readPosition = position;

            float db = 0;
            int length = count;
            var pitches = detector.getPitch(samples, 0, ref length, ref db, clip.frequency, true, false);
            if (pitches.Count > 0)
            {
                onPitchDetected?.Invoke(pitches, db);
            }
        }
    }
}
