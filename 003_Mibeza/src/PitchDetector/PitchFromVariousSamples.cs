/*
 * Records several microphone clips, one per clip type, into a serialized list of entries, and
 * later runs a RAPT pitch detector over each clip. StartRecording ends any active recording, then
 * starts a coroutine that records into the entry matching currentType until recordingDuration
 * seconds pass and updates that entry's button label. currentType is the state that ties
 * StartRecording, RecordClip and StopRecording to a single list entry. ShowAnalysis fills
 * pitchValues for every entry and sets null for entries that have no clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PitchDetector
{
    public class PitchFromVariousSamples : MonoBehaviour
    {
        /// <summary>
        /// In seconds: used both as the microphone buffer length and as the coroutine's stop time.
        /// </summary>
        public int recordingDuration = 15;
        private int micSampleRate = 22050;

        private bool recording;
        private RecordedClipType currentType;
        [SerializeField] private List<RecordedSample> recordedSamples;
        private float startTime;
        public float RecordingTime => Time.time - startTime;

        public void StartRecording(int type)
        {
            if (recording)
            {
                StopRecording();
            }
            // Asking again for the type in progress stops it without restarting, so one button
            // both starts and stops.
            if ((int)currentType == type)
            {
                return;
            }

            currentType = (RecordedClipType)type;
            StartCoroutine(RecordClip());
        }

        private int GetCurrentSampleDataIndex()
        {
            // Returns -1 when no entry has the current type, so the list needs one entry for each
            // type used.
            return recordedSamples.FindIndex(x => x.recordedClipType == currentType);
        }
        private IEnumerator RecordClip()
        {
            recording = true;
            // A null device name selects the default microphone, and the clip is the buffer it
            // fills.
            recordedSamples[GetCurrentSampleDataIndex()].audioClip = Microphone.Start(null, true, recordingDuration, micSampleRate);

            recordedSamples[GetCurrentSampleDataIndex()].buttonText.text = "stop";
            startTime = Time.time;
            // The condition is checked every frame; with 15 seconds, StopRecording runs once
            // Time.time passes startTime plus 15.
            yield return new WaitWhile(() => RecordingTime < recordingDuration);
            StopRecording();
        }

        private void StopRecording()
        {
            Microphone.End(null);
            recording = false;
            // Disabling the button keeps a finished type from being recorded again.
            recordedSamples[GetCurrentSampleDataIndex()].buttonText.gameObject.GetComponentInParent<Button>().interactable = false;
            recordedSamples[GetCurrentSampleDataIndex()].buttonText.text = "recorded";
        }

        public void ShowAnalysis()
        {
            foreach (var sample in recordedSamples)
            {
                sample.pitchValues = GetPitchValues(sample.audioClip);
            }
        }

        private List<float> GetPitchValues(AudioClip clipToAnalyse)
        {
            if (clipToAnalyse == null)
            {
                return null;
            }
            // The pitch search is limited to 50–800 Hz at the clip's own sample rate.
            RAPTPitchDetector pitchDetector = new
              RAPTPitchDetector(clipToAnalyse.frequency, 50f, 800f);

            // clip.samples counts samples per channel, and reading from offset 0 covers the whole
            // clip.
            float[] samplesData = new float[clipToAnalyse.samples];
            clipToAnalyse.GetData(samplesData, 0);
            float cf = 0f;
            
            return pitchDetector.getPitch(samplesData, ref cf, clipToAnalyse.frequency);
        }
    }

    [System.Serializable]
    public class RecordedSample
    {
        public string name;
        public RecordedClipType recordedClipType;
        public AudioClip audioClip;
        public PitchGraph pitchGraph;
        public TextMeshProUGUI buttonText;
        public List<float> pitchValues = new List<float>();
    }
}
