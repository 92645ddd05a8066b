/*
 * Scores the user's live speaking performance during a recording and reports an audience stance.
 * Recording start and stop events toggle tracking; Update accumulates time and, every
 * trackingInterval seconds, samples each configured tracker, stores the raw value in
 * PerformanceData and sums grade points. Those points feed a decaying, clamped running score, and
 * the first threshold band containing that score is raised through OnUserPerformanceAnalysis with
 * its stance and coverage.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;

public class PerformanceTrackerManager : MonoBehaviour
{
    [System.Serializable]
    public class PerformanceThreshold
    {
        public Stances stance;

        public float minThreshold;
        public float maxThreshold;
        public float coverage;
    }
    
    public delegate void PerformanceTrackerHandler(Stances audienceStance, float coverage);

    /// <summary>
    /// Seconds between samples, and also the delay before the first sample after recording starts.
    /// </summary>
    [SerializeField] private int trackingInterval = 5;
    [SerializeField] private PerformanceTrackersData userPerformanceThresholds;
    [SerializeField] private float minScore = 0;
    [SerializeField] private float maxScore = 1f;
    /// <summary>
    /// Subtracted on every sample, so the score drifts down by this much per interval unless the
    /// trackers award points.
    /// </summary>
    [SerializeField] private float scoreDecay = 0.1f;

    [SerializeField] private List<PerformanceThreshold> performanceThresholds = new List<PerformanceThreshold>();

    private PerformanceData userPerformanceData;
    private PerformanceAnalysisManager performanceAnalysisManager;

    private SpeechRateDetection speechRateDetection;

    private float trackingTime;
    private float timer;
    private float performanceScore;

    private bool isTracking;

    public PerformanceTrackerHandler OnUserPerformanceAnalysis;

    private const int volumeSamplesCount = 10;
    private const int pitchSamplesCount = 25;

    /// <summary>
    /// With score 1, decay 0.1 and gained 0.3: 1 - 0.1 + 0.3 = 1.2, clamped to maxScore 1; gained
    /// -0.5 instead gives 0.4.
    /// </summary>
    private void RecalculateScore(float newPoints)
    {
        performanceScore -= scoreDecay;
        performanceScore += newPoints;
        performanceScore = Mathf.Clamp(performanceScore, minScore, maxScore);
    }

    private void Awake()
    {
        Init();
    }

    private void StartTracking()
    {
        isTracking = true;
        // The score restarts at 1, but the PerformanceData lists are not cleared, so samples from
        // earlier recordings remain in them.
        performanceScore = 1;
        trackingTime = 0;
        timer = 0;
    }

    private void StopTracking()
    {
        isTracking = false;
    }

    private void Init()
    {
        userPerformanceData = new PerformanceData();
        performanceAnalysisManager = Singleton<PerformanceAnalysisManager>.Instance;
        speechRateDetection = FindObjectOfType<SpeechRateDetection>();
        // Subscribed in Awake and removed only in OnDestroy, so recording events still toggle
        // isTracking while the component is disabled, although Update then does not run.
        RecordingSequence.RecordingStarted += StartTracking;
        RecordingSequence.RecordingStopped += StopTracking;
    }

    private void CollectTrackingData()
    {
        float gainedPoints = 0f;

        foreach (PerformanceTrackersData.PerformanceTracker tracker in userPerformanceThresholds.trackers)
        {
            // The timestamp is the total tracking time rather than the interval, so samples are
            // ordered by seconds since recording start.
            PerformanceData.PerformanceScore collectedTrackerScore = new PerformanceData.PerformanceScore(0, trackingTime);

            switch (tracker.type)
            {
                case (PerformanceTrackersData.PerformanceTrackerType.Pace):
                    collectedTrackerScore.score = speechRateDetection.CurrentSpeechRate;
                    gainedPoints += EvaluateTracker(tracker, collectedTrackerScore.score);
                    userPerformanceData.pace.Add(collectedTrackerScore);
                    break;
                case (PerformanceTrackersData.PerformanceTrackerType.Volume):
                    collectedTrackerScore.score = performanceAnalysisManager.VoiceMetadata.GetMovingAverageVolume(volumeSamplesCount);
                    gainedPoints += EvaluateTracker(tracker, collectedTrackerScore.score);
                    userPerformanceData.volume.Add(collectedTrackerScore);
                    break;
                case (PerformanceTrackersData.PerformanceTrackerType.Intonation):
                    // When the volume detector reports silence, intonation scores zero instead of
                    // measuring pitch from quiet input; a missing detector counts as not silent.
                    if (Singleton<VolumeDetector>.Instance?.silenceTriggered == true)
                    {
                        collectedTrackerScore.score = 0;
                    }
                    else
                    {
                        performanceAnalysisManager.VoiceMetadata.GetMovingPitchVariation(pitchSamplesCount, out float _, out float stdDev2);
                        collectedTrackerScore.score = stdDev2;
                    }
                    gainedPoints += EvaluateTracker(tracker, collectedTrackerScore.score);
                    userPerformanceData.intonation.Add(collectedTrackerScore);
                    break;
                case (PerformanceTrackersData.PerformanceTrackerType.HandGestures):
                    // Outside VR this tracker is skipped entirely: no sample is stored and it adds
                    // no points.
                    if (!AppSettings.Features.VR) break;
                    collectedTrackerScore.score = PerformanceAnalysisHelper.AverageHandVelocity();
                    gainedPoints += EvaluateTracker(tracker, collectedTrackerScore.score);
                    userPerformanceData.handGestures.Add(collectedTrackerScore);
                    break;
                case (PerformanceTrackersData.PerformanceTrackerType.EyeContact):
                    if (!AppSettings.Features.VR) break;
                    // Eye contact time is normalised against the total tracking time; the out
                    // string is discarded.
                    collectedTrackerScore.score =
                        PerformanceAnalysisHelper.EyeContactTimeNormalised(PerformanceAnalysisHelper.GetEyeContactTime(), trackingTime, out string _);
                    gainedPoints += EvaluateTracker(tracker, collectedTrackerScore.score);
                    userPerformanceData.eyeContact.Add(collectedTrackerScore);
                    break;
            }
        }

        EvaluateTrackingThresholds(gainedPoints);
    }

    private float EvaluateTracker(PerformanceTrackersData.PerformanceTracker tracker, float trackerValue)
    {
        float points = 0f;

        // Every grade whose inclusive range holds the value adds its score, so overlapping grades
        // stack and a value in no grade earns 0; grades [0,1] worth 0.5 and [0.5,2] worth -0.2
        // give a value of 0.7 a total of 0.3.
        for (int i = 0; i < tracker.grades.Length; i++)
        {
            PerformanceTrackersData.PerformanceGrade currentGrade = tracker.grades[i];
            if (trackerValue >= currentGrade.min && trackerValue <= currentGrade.max)
            {
                points += currentGrade.score;
            }
        }

        return points;
    }

    private void EvaluateTrackingThresholds(float gainedPoints)
    {
        RecalculateScore(gainedPoints);

        // Bands are checked in list order and only the first containing the score is reported; if
        // none match, no event fires.
        foreach (PerformanceThreshold performanceThreshold in performanceThresholds)
        {
            if (performanceScore >= performanceThreshold.minThreshold && performanceScore <= performanceThreshold.maxThreshold)
            {
                OnUserPerformanceAnalysis?.Invoke(performanceThreshold.stance, performanceThreshold.coverage);
                return;
            }
        }
    }

    private void Update()
    {
        if (isTracking)
        {
            trackingTime += Time.deltaTime;
            timer += Time.deltaTime;

            // The timer resets to zero instead of subtracting the interval, so each frame's
            // overshoot is dropped and sampling drifts slightly later over time.
            if (timer >= trackingInterval)
            {
                timer = 0f;
                CollectTrackingData();
            }
        }
    }

    private void OnDestroy()
    {
        RecordingSequence.RecordingStarted -= StartTracking;
        RecordingSequence.RecordingStopped -= StopTracking;
    }
}
