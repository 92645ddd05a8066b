using PitchDetector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Android;

/// <summary>
/// Used for anaylising an audio clip for the given pitch frequency in Hertz
/// and ploting average pitch over given sample windows
/// </summary>
public class AudioPitchAnalysis : MonoBehaviour
{

    [SerializeField]
    private float sampleWindowSizeInSecs = 1.0f; // Size of the sample window in seconds

    [SerializeField]
    private InputSource inputSource = InputSource.Microphone;

    [SerializeField]
    private AudioClip clipToAnalyse;

    public MicrophonePitchDetector detector;
    [SerializeField]
    private TextMeshProUGUI pitchValue;
    [SerializeField] PitchGraph pitchGraph;

    List<KeyValuePair<float, float>> pitches;
    List<KeyValuePair<float, float>> decibels;

    void Awake()
    {
        // App has not been authorised with permissions, so request them
        if (Permission.HasUserAuthorizedPermission(Permission.Microphone) is false)
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }
    }

    void OnEnable()
    {
        // This isn't ideal behavior but may be needed for when debugging mid analysis
        if (inputSource == InputSource.AudioClip)
            return;

        detector.onPitchDetected += ProcessPitches;

        detector.onMicOn += pitchGraph.Reset;
        detector.onMicOff += pitchGraph.FinalizeGraph;
    }
    void OnDisable()
    {
        // This isn't ideal behavior but may be needed for when debugging mid analysis
        if (inputSource == InputSource.AudioClip)
            return;

        detector.onPitchDetected -= ProcessPitches;

        detector.onMicOn -= pitchGraph.Reset;
        detector.onMicOff -= pitchGraph.FinalizeGraph;
    }

    /// <summary>
    /// Materialised with ToList so the caller's Any and Average do not scan the whole list twice;
    /// the end time is exclusive, so adjacent word windows never share a sample.
    /// </summary>
    private static IEnumerable<float> GetRange(IEnumerable<KeyValuePair<float, float>> values, float startTime, float endTime)
        => values.Where(x => x.Key >= startTime && x.Key < endTime).Select(x => x.Value).ToList();

    /// <summary>
    /// Pitches of 80 Hz or less, including zero, are dropped before averaging so they do not pull
    /// the word average down.
    /// </summary>
    static bool IsValidPitch(float pitch) => pitch > 80;

    static void PrintFloatList(IEnumerable<float> res)
    {
        var sb = new StringBuilder();

        foreach (var x in res)
        {
            sb.Append(Mathf.RoundToInt(x).ToString() + ", ");
        }
    }

    /// <summary>
    /// Returns 0 when the window holds no valid pitch; otherwise the mean divided by 800, e.g. a
    /// 200 Hz mean gives 0.25. Needs ProcessAudioClip to have run first, since pitches is only
    /// created there.
    /// </summary>
    public float GetAveragePitchFor(float startTime, float endTime)
    {
        // Need to get all valid pitches and only average
        // the ones between thresholds and ignore the bad ones
        var values = GetRange(pitches, startTime, endTime)
            .Where(IsValidPitch);

        if (values.Any() is false)
        {
            return 0.0f;
        }

        var average = values.Average();

        // 800 matches the upper bound given to the pitch detector, so detector output maps into
        // roughly 0..1.
        average = average / 800.0f;

        return average;
    }

    /// <summary>
    /// Returns 0 for an empty window; otherwise the mean dB mapped from -80..0 into 0..1, e.g. -20
    /// dB gives 0.75. Values outside that range clamp to 0 or 1.
    /// </summary>
    public float GetAverageDecibelsFor(float startTime, float endTime)
    {
        var values = GetRange(decibels, startTime, endTime);

        if (values.Any() is false)
        {
            return 0.0f;
        }

        var average = values.Average();

        const float kMinDecibels = -80.0f;
        const float kMaxDecibels = 0.0f;

        return Mathf.InverseLerp(kMinDecibels, kMaxDecibels, average);
    }

    /// <summary>
    /// Empty batches are skipped so the graph is never asked to plot nothing.
    /// </summary>
    void ProcessPitches(List<float> pitches, List<float> times, float db)
    {
        if (pitches.Count <= 0)
            return;

        if (pitchGraph)
        {
            pitchGraph.Plot(pitches, times, db);
        }
    }


    /// <summary>
    /// This will evaluate the pitch for the entirety of the given audio clip
    /// </summary>
    public void ProcessAudioClip()
    {
        // Store the timed pitches processed from the audio clip
        pitches = new();
        // Store the timed volumes for the audio clip
        decibels = new();

        // Create a pitch detector
        var pitchDetector = new RAPTPitchDetector(clipToAnalyse.frequency, 50, 800);

        // Retrieve a copy of the audio clip data on the main thread
        var data = new float[clipToAnalyse.samples];
        // GetData has to run on the main thread, so the whole clip is copied up front.
        clipToAnalyse.GetData(data, 0);

        // Passed by ref to getPitch, which writes the window's loudness into it.
        float dB = 0;

        // Clear the plot
        pitchGraph.Reset();

        // Calculate the number of samples that will make up the window
        int sampleWindow = Mathf.CeilToInt(sampleWindowSizeInSecs * clipToAnalyse.frequency);

        // Create a buffer to contain the window
        var windowBuffer = new float[sampleWindow];

        int samplesProcessed = 0;

        float timeInSecs = 0.0f;

        // Iterate until we have processed the entire file
        while (samplesProcessed < data.Length)
        {
            var remainingSamples = data.Length - samplesProcessed;
            // The last window may be shorter than sampleWindow; only that many samples are copied,
            // so the tail of windowBuffer still holds samples from the previous window.
            var sampleCountToProcess = Mathf.Min(sampleWindow, remainingSamples);
            Array.Copy(data, samplesProcessed, windowBuffer, 0, sampleCountToProcess);

            var pchDetect = pitchDetector.getPitch(windowBuffer, ref dB, clipToAnalyse.frequency);

            // Since the pitch is evenly distributed over the entire window
            // We need to convert the pitch to a time point in the audio sample for scrubbing ability
            // secs = (progress / sampleRate) / numOfPitches

            List<float> evenlyDistributedTimes = new();

            // For each pitch perform work
            var secsPerPitch = (sampleCountToProcess / (float)clipToAnalyse.frequency) / pchDetect.Count();

            // Iterate through each pitch and create the corresponding the time point
            // The pitch at index 0 will be the first of the set and the last index maps to the window end
            for (var i = 0; i < pchDetect.Count(); i++)
            {
                // Example: a 1 s window at 16000 Hz with 4 pitches gives 0.25 s per pitch, so
                // times start, +0.25, +0.5, +0.75.
                var time = timeInSecs + secsPerPitch * i;

                pitches.Add(new KeyValuePair<float, float>(time, pchDetect[i]));

                // Plot w/ new time stamps
                evenlyDistributedTimes.Add(time);
            }

            // The decibels represent the entire window, so use the start time
            decibels.Add(new KeyValuePair<float, float>(timeInSecs, dB));

            // Plot analysed frame
            ProcessPitches(pchDetect, evenlyDistributedTimes, dB);

            // Advances by the full window even on the short last window; the loop still ends
            // because samplesProcessed then reaches or passes data.Length.
            samplesProcessed += sampleWindow;

            // Convert samples processed to time in seconds
            timeInSecs = (float)samplesProcessed / clipToAnalyse.frequency;
        }
    }

    public enum InputSource { Microphone, AudioClip };
}
