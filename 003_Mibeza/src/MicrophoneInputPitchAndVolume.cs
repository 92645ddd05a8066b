using PitchDetector;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Android;

/// <summary>
/// Used to listen for realtime microphone pitch input and also
/// capture the volume
/// NOTE: VolumeGraph is no longer used, AudioPitchAnalysis is the backbone for post recording prosody analysis
/// </summary>
public class MicrophoneInputPitchAndVolume : MonoBehaviour
{
    [SerializeField]
    PitchDetector.MicrophonePitchDetector pitchDetectionManager;

    /// Text label of the current pitch of the recording
    [SerializeField]
    TextMeshProUGUI pitchValue;

    /// <summary>
    /// Text label of the current volume of the recording
    /// </summary>
    [SerializeField]
    TextMeshProUGUI volumeValue;

    /// <summary>
    /// This is the visual graph of the recorded pitch
    /// </summary>
    [SerializeField]
    PitchGraph pitchGraph;

    /// <summary>
    /// This is the visual graph of the recorded volume
    /// </summary>
    [SerializeField]
    VolumeGraph volumeGraph;

    /// <summary>
    /// This will display color overlays based on the analysed
    /// </summary>
    [SerializeField]
    OverlayHorizontal silenceOverlay;

    /// <summary>
    /// Not allowed to cache a UnityEvent return type as of 4/2024
    /// This is a work around. When recording is toggled off
    /// We will copy the data in and process it in CheckForSilence
    /// </summary>
    List<PitchDetector.PitchDetectionManager.Results> analysisSamples;

    /// <summary>
    /// A collection of sequential gaps with given silence (min/max) time stamps
    /// </summary>
    List<SilenceInformation> silenceInformation;

    [Header("Settings")]
    [SerializeField]
    float volumeLow;
    [SerializeField]
    float volumeHigh;
    [SerializeField]
    float silenceThreshold; // in decibels


    void Awake()
    {
        // App has not been authorised with permissions, so request them
        if (Permission.HasUserAuthorizedPermission(Permission.Microphone) is false)
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }

        // Created here once and appended to for every pitch batch; ResetSilence clears it
        // when a new recording starts.
        analysisSamples = new();
    }

    void OnEnable()
    {
        pitchDetectionManager.onPitchDetected += ProcessPitches;

        // Subscribed before the graph resets so the old overlay is removed when a new recording
        // starts.
        pitchDetectionManager.onMicOn += this.ResetSilence;

        pitchDetectionManager.onMicOn += pitchGraph.Reset;
        pitchDetectionManager.onMicOn += volumeGraph.ResetGraph;

        pitchDetectionManager.onMicOff += pitchGraph.FinalizeGraph;
        pitchDetectionManager.onMicOff += volumeGraph.FinalGraph;

        // Check for silence
        pitchDetectionManager.onMicOff += CheckForSilence;
    }
    void OnDisable()
    {
        pitchDetectionManager.onPitchDetected -= ProcessPitches;

        pitchDetectionManager.onMicOn -= this.ResetSilence;

        pitchDetectionManager.onMicOn -= pitchGraph.Reset;
        pitchDetectionManager.onMicOn -= volumeGraph.ResetGraph;

        pitchDetectionManager.onMicOff -= pitchGraph.FinalizeGraph;
        pitchDetectionManager.onMicOff -= volumeGraph.FinalGraph;

        pitchDetectionManager.onMicOff -= CheckForSilence;
    }

    void ProcessPitches(List<float> pitchList, List<float> times, float db)
    {
        if (pitchList.Count <= 0)
            return;

        if (volumeGraph)
        {
            volumeGraph.UpdateVolumeGraph(db);
        }

        var pitchAverage = pitchList.Average();
        pitchValue.text = pitchAverage.ToString("N0") + " Hz";
        volumeValue.text = db.ToString("N0") + " db";

        // Track sample
        // Record for f(x) = y graph
        analysisSamples.Add(new PitchDetector.PitchDetectionManager.Results(pitchDetectionManager.RecordingTime, pitchAverage, db));
    }

    /// <summary>
    /// Use when flating a new recording
    /// Will clear given min/max time stamp gaps
    /// And remove any overlays
    /// </summary>
    private void ResetSilence()
    {
        silenceInformation = new();
        analysisSamples.Clear();

        silenceOverlay.RemoveOverlay();
    }

    /// <summary>
    /// Search for given segments of a recording with silence
    /// A gap of silence that is between 2 segments of sound
    /// And add a color overlay if one is found
    /// Also create a list of min/max time stamps
    /// </summary>
    public void CheckForSilence()
    {
        // Consecutive samples below silenceThreshold merge into one gap; a louder sample closes
        // it. A lone quiet sample gives a gap of zero duration.
        var lastSilence = false;

        silenceInformation = new();

        for (var i = 0; i < analysisSamples.Count; i++)
        {
            if (analysisSamples[i].db < silenceThreshold)
            {
                if (lastSilence is true)
                {
                    silenceInformation[silenceInformation.Count - 1].endTime = analysisSamples[i].time;
                }
                else
                {
                    // Start a new one
                    lastSilence = true;
                    silenceInformation.Add(new(analysisSamples[i].time, analysisSamples[i].time));
                }
            }
            else
            {
                lastSilence = false;
            }
        }

        // Get difference
        for (var i = 0; i < silenceInformation.Count; i++)
        {
            silenceInformation[i].duration = silenceInformation[i].endTime - silenceInformation[i].startTime;
        }

        silenceOverlay.AddOverlays(silenceInformation);

        // Total duration
        var totalDuration = silenceInformation.Sum(x => x.duration);
        // Total length is taken as the time of the last sample, or 0 when there are none.
        var totalRecording = analysisSamples.Count > 0 ? analysisSamples[analysisSamples.Count - 1].time : 0f;

        BSLogger.Log($"Silence {totalDuration} of {totalRecording} total recording time", BSLogger.LogClassification.Info);
    }
}
[System.Serializable]
public class SilenceInformation
{
    public float startTime;
    public float endTime;
    public float duration;

    public SilenceInformation(float startTime, float endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }
}
