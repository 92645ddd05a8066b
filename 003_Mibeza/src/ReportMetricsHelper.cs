using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Intent;
using Microsoft.CognitiveServices.Speech.Translation;
using Mibeza;
using Mibeza.Utility;
using Mibeza.VR;
using Debug = UnityEngine.Debug;

/// <summary>
/// Starts and stops the trackers for a single take and builds its UserPerformanceTake.
/// </summary>
public class ReportMetricsHelper
{
    private AzureSpeechRecognitionManager recognitionManager;
    private SpeechRateDetection speechRateDetection;
    private PitchDetection pitchDetection;
    private VolumeDetector volumeDetector;
    private BodyLanguageCalculation bodyLanguageCalculation;


    private UserPerformanceTake userPerformanceTake;

    private bool collectionInProgress;

    /// <summary>
    /// This method gets all needed references, subscribes to events and starts measuring the metrics.
    /// </summary>
    /// <param name="voiceAlternative">Whether to use OpenAI detected text</param>
    public void StartTrackers(bool voiceAlternative)
    {
        // Finds the trackers again and creates a fresh take on every start, so data never leaks
        // between takes.
        Initialise();

        // Under voice alternative input no trackers run. Only the duration timer counts, and the
        // transcript is passed in at stop.
        if (!voiceAlternative)
        {
            recognitionManager.onFinalResultReceived += OnPhraseCompleted;


            recognitionManager.StartListening();

            pitchDetection.onPitchDetected += OnPitchDetected;
            pitchDetection.StartTracking();

            volumeDetector.enabled = true;

            PlayerRigManager.Instance.TrackHandMovement(true);

            GazeTracking.Instance.StartTracking();

            bodyLanguageCalculation.StartTracking();

            userPerformanceTake.sampleDuration = 0.0f;
        }

        collectionInProgress = true;
        // Not awaited, so the timer runs on while this returns. It stops on its own once
        // collectionInProgress turns false.
        TimerAsync(); //The timer is used to estimate the length of time the user is talking for, to calculate the average pitch and volume.
    }

    /// <summary>
    /// This method stops all trackers and populates user performance take.
    /// </summary>
    /// <param name="voiceAlternative">Whether to use OpenAI detected text</param>
    public async Task<UserPerformanceTake> StopTrackers(bool voiceAlternative, string transcript = "")
    {
        // Clearing this first stops the timer, so later awaits do not add to sampleDuration.
        collectionInProgress = false;

        if (!voiceAlternative)
        {
            recognitionManager.StopListening();

            pitchDetection.onPitchDetected -= OnPitchDetected;
            pitchDetection.StopTracking();

            float pitch;
            float deviance;

            // Pitch and volume come from samples stored with sampleDuration timestamps in
            // OnPitchDetected.
            userPerformanceTake.voiceMetadata.GetPitchVariation(out pitch, out deviance);

            userPerformanceTake.voicePitchMetric.deviation = deviance;
            userPerformanceTake.voicePitchMetric.averagePitch = pitch;
            // This value is not measured. It is always 16000.
            userPerformanceTake.voicePitchMetric.samplingFrequency = 16000; //HARD CODED VALUE. See notes on PitchDetector

            volumeDetector.enabled = false;
            userPerformanceTake.voiceVolumeMetric.averageDecibels =
                userPerformanceTake.voiceMetadata.GetAverageVolume();

            bodyLanguageCalculation.StopTracking();
            userPerformanceTake.bodyLanguageMetric.bodyLanguageScore =
                bodyLanguageCalculation.closedBodyLanguageTimer;

            PlayerRigManager.Instance.TrackHandMovement(false);

            userPerformanceTake.handMovementMetric.averageVelocity = PerformanceAnalysisHelper.AverageHandVelocity();

            GazeTracking.Instance.StopTracking();

            userPerformanceTake.gazeMetric.captureType = GazeCaptureType.HeadTracking;

            userPerformanceTake.gazeMetric.targets = GazeTracking.Instance.GetTargets();

            //wait for remaining sentence to be processed
            await Task.Delay(2000);

            recognitionManager.onFinalResultReceived -= OnPhraseCompleted;
        }
        else
        {
            userPerformanceTake.transcriptMetric.transcript = transcript;
        }

        // The filler list comes from localisation, so the fillers counted depend on the current
        // language.
        string fillers = Localisation.GetText("analytics/fillers", true);

        string fillerMatches = "";
        // The count and the matches array come from two different helpers, so their lengths may
        // not agree.
        int numberOfFillers = PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives(userPerformanceTake.transcriptMetric.transcript, fillers, out fillerMatches);
        userPerformanceTake.fillerAnalysisMetric.count = numberOfFillers;
        userPerformanceTake.fillerAnalysisMetric.matches = TextUtils.GetKeywordMatchesOrAlternatives(userPerformanceTake.transcriptMetric.transcript, fillers).ToArray();

        // Never returns null as written. It returns the same object that the next StartTrackers
        // replaces.
        return userPerformanceTake;
    }


    /// <summary>
    /// This method returns user response text
    /// </summary>
    /// <returns>user response sring</returns>
    public string GetUserSpokenTranscript()
    {
        return userPerformanceTake.transcriptMetric.transcript;
    }
    
    /// <summary>
    /// This method initialises data tracker class by class until finishing loading all of them. That method should be called once a time only.
    /// </summary>
    private void Initialise()
    {
        // FindObjectOfType returns null when a component is missing. The volumeDetector line below
        // then throws.
        recognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;

        speechRateDetection = UnityEngine.Object.FindObjectOfType<SpeechRateDetection>();
        pitchDetection = UnityEngine.Object.FindObjectOfType<PitchDetection>();
        volumeDetector = UnityEngine.Object.FindObjectOfType<VolumeDetector>();
        volumeDetector.enabled = false;
        bodyLanguageCalculation = UnityEngine.Object.FindObjectOfType<BodyLanguageCalculation>();

        InitialiseData();
    }

    /// <summary>
    /// This method appends user transcript text once a phrase is completed, to prepare the full transcript at the end of the sample collecting.
    /// </summary>
    void OnPhraseCompleted(SpeechRecognitionResult result)
    {
        // Each final phrase is appended with a trailing space, so the transcript ends in a space.
        userPerformanceTake.transcriptMetric.transcript += result.Text + " ";
        BSLogger.Log("Transcript updated to: " + userPerformanceTake.transcriptMetric.transcript, BSLogger.LogClassification.Transcript);
    }

    /// <summary>
    /// This method adds pitchList and db values - temporal ones and to be added into VoiceVolumePitch metric later.
    /// </summary>
    void OnPitchDetected(List<float> pitchList, float db)
    {
        // Samples are stamped with the elapsed talk time so far.
        userPerformanceTake.voiceMetadata.AddPitchSample(pitchList, userPerformanceTake.sampleDuration);
        userPerformanceTake.voiceMetadata.AddVolumeSample(db, userPerformanceTake.sampleDuration);
    }

    /// <summary>
    /// This method initialises the class holding all report performance data.
    /// </summary>
    private void InitialiseData()
    {
        userPerformanceTake = new UserPerformanceTake();
        userPerformanceTake.Initialise();
    }

    /// <summary>
    /// This method is an async timer counting the time while the user is talking.
    /// </summary>
    async Task TimerAsync()
    {
        // Also catches the timer being called after collection has already stopped.
        if (!collectionInProgress)
        {
            return;
        }
        
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();

        while (collectionInProgress)
        {
            var elapsedTime = (float)stopWatch.Elapsed.TotalSeconds;
            // Restarting each loop adds real elapsed time, not a fixed 0.1 s. This keeps the total
            // accurate when delays run long.
            stopWatch.Restart();

            if (userPerformanceTake != null)
            {
                userPerformanceTake.sampleDuration += elapsedTime;
            }
            
            await Task.Delay(100);
        }
        
        stopWatch.Stop();
    }
}
