/*
 * Holds one performance take: an optional recorded audio clip with its length in seconds, plus one
 * object per metric for transcript, gaze, filler words, hand movement, voice pitch, voice volume
 * and body language, along with voice metadata.
 */
using System;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// A suite of metric arrays for a performance
    /// </summary>
    [System.Serializable]
    public class UserPerformanceTake
    {
        /// <summary>
        /// sample duration in seconds (if there was audio recording
        /// </summary>
        public float sampleDuration;

        /// <summary>
        /// recorded audio sample
        /// </summary>
        public AudioClip audioRecording;

        public VoiceMetadata voiceMetadata;
        public TranscriptMetric transcriptMetric;
        public GazeMetric gazeMetric;
        public FillerAnalysisMetric fillerAnalysisMetric;
        public HandMovementMetric handMovementMetric;
        public VoicePitchMetric voicePitchMetric;
        public VoiceVolumeMetric voiceVolumeMetric;
        public BodyLanguageMetric bodyLanguageMetric;


        /// <summary>
        /// Resets the take by replacing every metric and the voice metadata with new instances and
        /// clearing the audio clip and its duration; the previous metric objects are replaced
        /// rather than cleared.
        /// </summary>
        public void Initialise()
        {
            transcriptMetric = new TranscriptMetric();
            gazeMetric = new GazeMetric();
            fillerAnalysisMetric = new FillerAnalysisMetric();
            handMovementMetric = new HandMovementMetric();
            voicePitchMetric = new VoicePitchMetric();
            voiceVolumeMetric = new VoiceVolumeMetric();
            bodyLanguageMetric = new BodyLanguageMetric();
            voiceMetadata = new VoiceMetadata();
            audioRecording = null;
            sampleDuration = 0;

        }

    }


}
