/*
 * Gathers performance samples as takes and turns them into a report submission on the LMS service.
 * Initialise resets the report, transcript and take list and reads the voice-alternative flag,
 * which StartCollectingSample and StopCollectingSample hand to the metrics helper. Each successful
 * stop appends one take. PostSubmission builds a body that merges all takes through
 * CombineSamplesOfType and stores the returned report, whose id PutSubmission then uses, so a post
 * must succeed before a put.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;

/// <summary>
/// This class is responsible for collating all user sample metrics and combining those into report submissions.
/// </summary>
public class ReportManager: Singleton<ReportManager>
{
    [HideInInspector] public Report report;
    [HideInInspector] public Transcript reportTranscript = new Transcript();
    [HideInInspector] public ReportMetricsHelper reportMetricsHelper = new ReportMetricsHelper();

    /// <summary>
    /// Holds one entry per successful StopCollectingSample and is cleared only by Initialise, so
    /// every sample since then goes into the next submission.
    /// </summary>
    private List<UserPerformanceTake> takes = new List<UserPerformanceTake>();

    private const string AnonymousUserID = "anonymous";

    private bool voiceAlternative;

    public void Initialise()
    {
        report = new Report();
        reportTranscript = new Transcript();
        takes = new List<UserPerformanceTake>();

        // Read only here, so a change to this setting takes effect at the next Initialise; the
        // same value goes to StartTrackers and StopTrackers, so a sample is stopped the way it was
        // started.
        voiceAlternative = ConfigManager.GetBool("voiceAlternativeInput", false);
    }
    
    /// <summary>
    /// This method starts all data trackers and inform about the listening process is in progress
    /// </summary>
    public void StartCollectingSample()
    {
        reportMetricsHelper.StartTrackers(voiceAlternative);

        BSLogger.Log("Started collecting sample", BSLogger.LogClassification.Transcript);
    }

    /// <summary>
    /// This method stops all data trackers and inform that the sampling process is finished
    /// </summary>
    public async Task<bool> StopCollectingSample(string transcript = "")
    {
        // A null take means no sample was produced; it is logged and kept out of the take list.
        var take = await reportMetricsHelper.StopTrackers(voiceAlternative, transcript);

        if (take != null)
        {
            takes.Add(take);
            BSLogger.Log("Stopped collecting sample", BSLogger.LogClassification.Transcript);
            return true;
        }
        else
        {
            BSLogger.Log("Sample not collected", BSLogger.LogClassification.Error);
            return false;
        }
    }

    /// <summary>
    /// This method calls POST API request to retrieve a submission and wait until api response is completed.
    /// </summary>
    public async Task<bool> PostSubmission()
    {
        SubmissionRequestBody body = PrepareSubmissionBody();

        // The URL carries the current localisation language code; a null response is logged as a
        // failure and leaves the previous report in place.
        APIHelper.APIDataWrapper<Report> response = await APIHelper.Post<APIHelper.APIDataWrapper<Report>>(Mibeza.PostSubmission.Url(I2.Loc.LocalizationManager.CurrentLanguageCode), body, NetworkConnections.Service.LMS);

        if (response == null)
        {
            BSLogger.Log("Failed to post submission", BSLogger.LogClassification.Error);
            return false;
        }

        // The returned report replaces the local one, and its id is what PutSubmission later
        // sends.
        report = response.data;

        return true;
    }

    /// <summary>
    /// This method calls PUT API request to send the submission.
    /// </summary>
    public async Task<bool> PutSubmission(bool submit)
    {
        PutSubmissionBody body = new PutSubmissionBody();
        // Falls back to the anonymous ID only when the profile ID is null; an empty ID is sent as
        // it is.
        body.endUserId = UserProfileManager.Instance.userProfile.ID ?? AnonymousUserID;

        // Addresses the report stored by PostSubmission through report.id, with submit passed into
        // the URL; only a null response counts as failure.
        var successfulResponse = await APIHelper.Put<string>(Mibeza.PutSubmission.Url(report.id, submit, I2.Loc.LocalizationManager.CurrentLanguageCode), body, NetworkConnections.Service.LMS);

        if (successfulResponse == null)
        {
            BSLogger.Log("Failed to put submission", BSLogger.LogClassification.Error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// This method combines captured samples into two variables - Sum of sampling time and all metrics combined.
    /// </summary>
    private (float, Metric[]) CombineSamplesOfType()
    {
        // Becomes the capture duration: the sum of every take's sampleDuration.
        float sumOfSampleDuration = 0.0f;
        List<Metric> combinedMetrics = new List<Metric>();

        TranscriptMetric transcriptMetric = new TranscriptMetric();
        GazeMetric gazeMetric = new GazeMetric();
        FillerAnalysisMetric fillerAnalysisMetric = new FillerAnalysisMetric();
        HandMovementMetric handMovementMetric = new HandMovementMetric();
        VoicePitchMetric voicePitchMetric = new VoicePitchMetric();
        VoiceVolumeMetric voiceVolumeMetric = new VoiceVolumeMetric();
        BodyLanguageMetric bodyLanguageMetric = new BodyLanguageMetric();

        // Adds one fresh metric of each of seven kinds, so the array always has seven entries in
        // this order: transcript, gaze, filler analysis, hand movement, voice pitch, voice volume,
        // body language.
        combinedMetrics.Add(transcriptMetric);
        combinedMetrics.Add(gazeMetric);
        combinedMetrics.Add(fillerAnalysisMetric);
        combinedMetrics.Add(handMovementMetric);
        combinedMetrics.Add(voicePitchMetric);
        combinedMetrics.Add(voiceVolumeMetric);
        combinedMetrics.Add(bodyLanguageMetric);

        float averagePitch = 0;
        float deviation = 0;
        float averageDecibels = 0;
        float averageHandMovement = 0;
        float averageBodyLanguagePitch = 0;

        foreach (var t in takes) {
            sumOfSampleDuration += t.sampleDuration;

            // These three merge through their Combine overrides: each transcript gets a trailing
            // space, so takes "hi" and "bye" give "hi bye ", gaze times for the same target add
            // up, and filler counts add while match lists concatenate.
            transcriptMetric.Combine(t.transcriptMetric);
            gazeMetric.Combine(t.gazeMetric);
            fillerAnalysisMetric.Combine(t.fillerAnalysisMetric);
            
            // The scalar values are only summed here and are divided by the take count after the
            // loop.
            averagePitch += t.voicePitchMetric.averagePitch;
            deviation += t.voicePitchMetric.deviation;
            averageDecibels += t.voiceVolumeMetric.averageDecibels;
            averageHandMovement += t.handMovementMetric.averageVelocity;
            averageBodyLanguagePitch += t.bodyLanguageMetric.bodyLanguageScore;
        }

        // Gives a plain mean per take, not weighted by duration: pitches 100 and 200 from takes of
        // 1 s and 9 s average to 150. The combined pitch metric's samplingFrequency is never set
        // here, so it keeps its default of 0.
        handMovementMetric.averageVelocity = averageHandMovement / takes.Count;
        voicePitchMetric.averagePitch = averagePitch / takes.Count;
        voicePitchMetric.deviation = deviation / takes.Count;
        voiceVolumeMetric.averageDecibels = averageDecibels / takes.Count;
        bodyLanguageMetric.bodyLanguageScore = averageBodyLanguagePitch / takes.Count;

        return (sumOfSampleDuration, combinedMetrics.ToArray());
    }


    /// <summary>
    /// This method returns prepared body class used by POST and PUT api requests.
    /// </summary>
    private SubmissionRequestBody PrepareSubmissionBody()
    {
        SubmissionRequestBody body = new SubmissionRequestBody();
        body.meta = new Dictionary<string, object>();
        body.endUserId = UserProfileManager.Instance.userProfile.ID ?? AnonymousUserID;
        // Reads the conversation id from the current scenario's request data, linking the
        // submission to that chat.
        body.chatId = ScenarioManager.Instance.CurrentScenario.llmRequestsData.GetConversation().id;
        body.visible = false;
        body.contentId = ContentTracker.currentUnitInfo.ID;
        body.assignmentId = ContentTracker.selectedAssignmentID;
        body.unitId = ContentTracker.selectedUniquePathwayUnitID;
        body.customisationId = ContentTracker.selectedCustomisationID;
        body.classId = ContentTracker.ClassID;
        body.metrics = new Metrics();
        body.metrics.customisationId = ContentTracker.selectedCustomisationID;
        body.metrics.platform = AppSettings.Platform.ToString();
        body.userInfo = AvatarManager.GetUserAvatarInfo();
        // The speaker-and-parts Transcript object is sent alongside the plain-text
        // TranscriptMetric held in the metrics array.
        body.metrics.transcript = reportTranscript;

        float sampleDuration;
        Metric[] metrics;

        (sampleDuration, metrics) = CombineSamplesOfType();
        
        body.metrics.captureDuration = sampleDuration;
        body.metrics.metrics = metrics;

        return body;
    }
}
