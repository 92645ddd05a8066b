/*
 * Runs one analysed response from start to grading. A caller drives it through CallAnalysisAction
 * with Start, Pause, Resume and Stop. These switch the sibling trackers on and off according to
 * the flags in the current AnalysisUIConfig, and fold their readings into a shared AnalysisData
 * and VoiceMetadata. While subscribed, speech recognition results and pitch callbacks append to
 * that state. Stop posts a measurement event to reporting; CalculateAnalysis is then called to
 * grade each score criterion, post the scores and total the grades. When the
 * "voiceAlternativeInput" config flag is set, no tracker runs, so only criteria that read the
 * transcript, session state or LLM helpers can complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Utility;
using Mibeza.VR;
using Microsoft.CognitiveServices.Speech;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Singleton that expects its detection components on the same GameObject, since Awake fetches
    /// them with GetComponent.
    /// </summary>
    public class PerformanceAnalysisManager : Singleton<PerformanceAnalysisManager>
    {
        #region Core data

        /// <summary>
        /// These expose the current session's objects; StartAnalysis replaces them with new
        /// instances, so a reference taken before a Start still points at the previous session.
        /// </summary>
        public AnalysisData AnalysisData => analysisData;
        public VoiceMetadata VoiceMetadata => voiceMetadata;
        public PitchDetection PitchDetector => pitchDetection;
        /// <summary>
        /// When set, ProcessScoreCriteria logs each criterion's type, completion flag, result value
        /// and annotations.
        /// </summary>
        public bool debugResults;

        #endregion

        #region attributes

        private AnalysisData analysisData;
        private VoiceMetadata voiceMetadata;
        private AzureSpeechRecognitionManager speechRecognitionManager;

        private bool dataCollectionInProgress; //A single measurement current open (part of the analysis session)
        private bool isPaused;  //Analysis session is paused
        private bool analysisInProgress; //something is using this script at all
        /// <summary>
        /// Guards UpdateResponseTime so the elapsed time of one start-or-resume span is added at
        /// most once, even when both Pause and Stop call it.
        /// </summary>
        private bool responseTimeUpdated;

        /// <summary>
        /// Set by Start when a config is passed, or by StartOnRecording. Pause, Resume, Stop and
        /// CalculateAnalysis read its flags without a null check.
        /// </summary>
        [HideInInspector] public AnalysisUIConfig currentAnalysisUIConfig;

        private HeadMovementDetection headMovementDetection;
        private PowerPoseDetection powerPoseDetection;
        private SpeechRateDetection speechRateDetection;
        private ParticipationDetection participationDetection;
        private PitchDetection pitchDetection;
        private VolumeDetector volumeDetector;
        private BodyLanguageCalculation bodyLanguageCalculation;
        private ScenarioManager scenarioManager;

        private float startTime; //Start time of the last start or resume
        #endregion

        /// <summary>
        /// Caches the sibling components once. Later methods call them directly; only
        /// SpeechRateDetection is checked before use.
        /// </summary>
        private void Awake()
        {
            dataCollectionInProgress = false;
            analysisInProgress = false;
            this.headMovementDetection = GetComponent<HeadMovementDetection>();
            this.powerPoseDetection = GetComponent<PowerPoseDetection>();
            this.speechRateDetection = GetComponent<SpeechRateDetection>();
            this.participationDetection = GetComponent<ParticipationDetection>();
            this.pitchDetection = GetComponent<PitchDetection>();
            this.volumeDetector = GetComponent<VolumeDetector>();
            // The volume detector starts enabled. Start and Resume re-enable it, and Pause and
            // Stop disable it, but only when prosody or speech recognition is on.
            this.volumeDetector.enabled = true;
            this.bodyLanguageCalculation = GetComponent<BodyLanguageCalculation>();
        }

        /// <summary>
        /// Entry point for the analysis lifecycle. The scenario and speech recognition singletons
        /// are fetched again on every call and stored in fields; the pause, stop and scoring paths
        /// use those stored references.
        /// </summary>
        public void CallAnalysisAction(AnalysisActionType actionType, AnalysisUIConfig analysisUIConfig = null)
        {
            scenarioManager = ScenarioManager.Instance;
            speechRecognitionManager = AzureSpeechRecognitionManager.Instance;
            
            switch (actionType)
            {
                case AnalysisActionType.Start:                  
                    // A null config keeps the one already stored, for example a config set earlier
                    // by StartOnRecording.
                    if (analysisUIConfig != null)
                    {
                        currentAnalysisUIConfig = analysisUIConfig;
                    }

                    // A Start during a pause resumes the existing session rather than creating new
                    // AnalysisData, so the transcript, response time and counts carry on.
                    if (isPaused)
                        ResumeAnalysis();
                    else StartAnalysis();
                    break;
                case AnalysisActionType.Stop:
                    StopAnalysis();
                    break;
                case AnalysisActionType.StartOnRecording:
                    // StartOnRecording only stores the config, even a null one, and starts no
                    // tracking.
                    currentAnalysisUIConfig = analysisUIConfig;             
                    break;
                case AnalysisActionType.Pause:
                    PauseAnalysis();
                    break;
                case AnalysisActionType.Resume:
                    ResumeAnalysis();
                    break;
                // ResumeOnRecording is accepted but does nothing.
                case AnalysisActionType.ResumeOnRecording:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates fresh AnalysisData tied to the current config and resets every criterion to
        /// Waiting. It then starts each tracker group the config enables; Pause, Resume and Stop
        /// later act on the same groups.
        /// </summary>
        private void StartAnalysis()
        {
            analysisData = new AnalysisData()
            {
                identifiable = currentAnalysisUIConfig
            };

            // Each start or resume adds one to analysisSessionCount. The GroupEyeContact criterion
            // divides the eye contact target count by it.
            analysisData.analysisSessionCount++;

            // A new VoiceMetadata is made for each session, so pitch and volume samples never
            // carry over from an earlier session (and typed answers measure none).
            voiceMetadata = new VoiceMetadata();

            // Without a config no tracker starts, and the return also skips the progress flags at
            // the end, so they keep their earlier values.
            if (currentAnalysisUIConfig == null)
                return;

            // A new session is graded on its own: results of the last one are cleared.
            foreach (var scoreCriteria in currentAnalysisUIConfig.scoreCriterias)
                scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;

            // With voice alternative input no tracker is started, but the session flags below are
            // still set.
            if (!ConfigManager.GetBool("voiceAlternativeInput"))
            {
                // Opens a timing span that UpdateResponseTime closes on Pause or Stop.
                startTime = Time.time;
                responseTimeUpdated = false;

                // Pitch tracking serves both prosody and speech recognition. Its callback stores
                // pitch and volume samples in voiceMetadata.
                if (currentAnalysisUIConfig.useProsody || currentAnalysisUIConfig.useSpeechRecognition)
                {
                    pitchDetection.onPitchDetected += OnPitchDetected;
                    pitchDetection.StartTracking();
                    volumeDetector.enabled = true;
                }

                if (currentAnalysisUIConfig.useSpeechRecognition)
                {
                    analysisData.closedBodyLanguageDuration = 0;
                    // KeepFullRecording is set, OnPhraseCompleted is subscribed to append final
                    // results to the transcript, and phrasesList is filled from
                    // PerformanceAnalysisHelper.GetKeywords for this identifiable and config.
                    speechRecognitionManager.KeepFullRecording = true;
                    speechRecognitionManager.onFinalResultReceived += OnPhraseCompleted;
                    speechRecognitionManager.phrasesList = PerformanceAnalysisHelper.GetKeywords(analysisData.identifiable, currentAnalysisUIConfig);
                    // When autoStartRecording is off, listening is not started here. Pause and
                    // Stop likewise only stop listening when this flag is set.
                    if (currentAnalysisUIConfig.autoStartRecording)
                        speechRecognitionManager.StartListening();
                    // Transcript and response time start from these values and then grow over
                    // later Resume spans.
                    analysisData.transcript = "";
                    analysisData.responseTime = 0;
                    // The explicit bool conversion uses Unity's object test, so a missing or
                    // destroyed SpeechRateDetection is skipped.
                    if ((bool)speechRateDetection)
                    {
                        speechRateDetection.StartTracking();
                    }
                }

                // Body tracking needs both the config flag and the VR feature. The same pair of
                // checks guards the body tracking in pause, resume and stop.
                if (currentAnalysisUIConfig.userBodyTracking && AppSettings.Features.VR)
                {
                    powerPoseDetection.StartTracking();
                    headMovementDetection.StartTracking();
                    PlayerRigManager.Instance.TrackHandMovement(true);
                    GazeTracking.Instance.StartTracking();
                    bodyLanguageCalculation.StartTracking();
                }

                if (currentAnalysisUIConfig.trackParticipation)
                {
                    // Participation tracking opens the microphone first; Pause and Stop close it
                    // with End.
                    BSMicrophone.Instance.StartMicrophone(false);
                    participationDetection.StartTracking();
                }
            }

            // These flags are set even when voice alternative input skipped every tracker, so Stop
            // still runs and posts measurements.
            dataCollectionInProgress = true;
            isPaused = false;
            analysisInProgress = true;
        }

        /// <summary>
        /// Closes the timing span, pauses the trackers that Start opened and copies their readings
        /// into analysisData, keeping the data for Resume or a later Stop. Unlike Stop, it has no
        /// analysisInProgress guard, so it reads currentAnalysisUIConfig directly.
        /// </summary>
        private void PauseAnalysis()
        {
            if (!ConfigManager.GetBool("voiceAlternativeInput"))
            {
                // Called before the trackers pause, so the span ends at the moment of the pause.
                UpdateResponseTime();

                if (currentAnalysisUIConfig.useProsody || currentAnalysisUIConfig.useSpeechRecognition)
                {
                    pitchDetection.PauseTracking();
                    pitchDetection.onPitchDetected -= OnPitchDetected;
                    volumeDetector.enabled = false;
                }

                if (currentAnalysisUIConfig.useSpeechRecognition)
                {
                    if (currentAnalysisUIConfig.autoStartRecording)
                        speechRecognitionManager.StopListening();
                    if ((bool)speechRateDetection)
                    {
                        speechRateDetection.PauseTracking();
                    }

                    // While unsubscribed, final recognition results do not reach the transcript.
                    speechRecognitionManager.onFinalResultReceived -= OnPhraseCompleted;
                }

                if (currentAnalysisUIConfig.userBodyTracking && AppSettings.Features.VR)
                {
                    powerPoseDetection.PauseTracking();
                    // Power pose, head movement, hand average and closed body language are
                    // overwritten with each tracker's current value. Eye contact time and target
                    // count are added to running totals instead.
                    analysisData.powerPoseDuration = powerPoseDetection.GetPowerPoseDuration();
                    headMovementDetection.PauseTracking();
                    analysisData.headMovementScore = headMovementDetection.GetHeadMovementAverage();
                    PlayerRigManager.Instance.PauseHandMovement(true);
                    analysisData.normalisedHandAverage = PerformanceAnalysisHelper.AverageHandVelocity();
                    GazeTracking.Instance.PauseTracking();
                    analysisData.eyeContactDuration += PerformanceAnalysisHelper.GetEyeContactTime();
                    analysisData.eyeContactTargetCount += PerformanceAnalysisHelper.GetEyeContactedCount();
                    bodyLanguageCalculation.PauseTracking();
                    analysisData.closedBodyLanguageDuration = bodyLanguageCalculation.closedBodyLanguageTimer;
                }

                if (currentAnalysisUIConfig.trackParticipation)
                {
                    BSMicrophone.Instance.End();
                    participationDetection.PauseTracking();
                }
            }

            // isPaused makes the next Start action resume this session instead of creating a new
            // one.
            dataCollectionInProgress = false;
            isPaused = true;
        }

        /// <summary>
        /// Updates the response time counter if it has not already been set on this response
        /// </summary>
        public void UpdateResponseTime()
        {
            // Example: startTime 10 s and a pause at 25 s add 15. A second call before the next
            // Start or Resume adds nothing. After a Resume at 40 s and a Stop at 50 s,
            // responseTime becomes 25.
            if (!responseTimeUpdated)
            {
                analysisData.responseTime += Time.time - startTime;
                responseTimeUpdated = true;
            }
        }
        
        /// <summary>
        /// Reopens a paused session. It counts a new span, restarts the timing span and resumes
        /// each tracker group. analysisData, voiceMetadata, the transcript and the criteria
        /// statuses are all kept.
        /// </summary>
        private void ResumeAnalysis()
        {
            analysisData.analysisSessionCount++;

            if (!ConfigManager.GetBool("voiceAlternativeInput"))
            {
                startTime = Time.time;
                responseTimeUpdated = false;
                if (currentAnalysisUIConfig.useProsody || currentAnalysisUIConfig.useSpeechRecognition)
                {
                    pitchDetection.ResumeTracking();
                    pitchDetection.onPitchDetected += OnPitchDetected;
                    volumeDetector.enabled = true;
                }

                if (currentAnalysisUIConfig.useSpeechRecognition)
                {
                    if ((bool)speechRateDetection)
                    {
                        speechRateDetection.ResumeTracking();
                    }

                    // Recognition settings are applied again because PauseAnalysis unsubscribed
                    // the handler; the keyword list is rebuilt from the same identifiable and
                    // config.
                    speechRecognitionManager.KeepFullRecording = true;
                    speechRecognitionManager.onFinalResultReceived += OnPhraseCompleted;
                    speechRecognitionManager.phrasesList = PerformanceAnalysisHelper.GetKeywords(analysisData.identifiable, currentAnalysisUIConfig);
                    if (currentAnalysisUIConfig.autoStartRecording)
                        speechRecognitionManager.StartListening();
                }

                if (currentAnalysisUIConfig.userBodyTracking && AppSettings.Features.VR)
                {
                    powerPoseDetection.ResumeTracking();
                    headMovementDetection.ResumeTracking();
                    // PauseHandMovement(false) undoes the pause set in PauseAnalysis;
                    // TrackHandMovement is not called again.
                    PlayerRigManager.Instance.PauseHandMovement(false);
                    GazeTracking.Instance.ResumeTracking();
                    bodyLanguageCalculation.ResumeTracking();
                }

                if (currentAnalysisUIConfig.trackParticipation)
                {
                    BSMicrophone.Instance.StartMicrophone(false);
                    participationDetection.ResumeTracking();
                }
            }

            dataCollectionInProgress = false;
            isPaused = false;
        }

        // Stop this session - continue if called will start a new session
        private void StopAnalysis()
        {
            // Once a session has stopped, further Stop calls return here without stopping trackers
            // or posting again. A paused session is still in progress, so Stop after Pause runs in
            // full.
            if (!analysisInProgress)
            {
                return;
            }
            
            // Closing all tracking actions
            dataCollectionInProgress = false;
            // Clearing isPaused means the next Start action builds a new session instead of
            // resuming.
            isPaused = false;

            if (!ConfigManager.GetBool("voiceAlternativeInput"))
            {
                // After a Pause this adds nothing, since the flag was already set; otherwise it
                // closes the current span.
                UpdateResponseTime();
                
                if (currentAnalysisUIConfig.useSpeechRecognition)
                {
                    if (currentAnalysisUIConfig.autoStartRecording) 
                        speechRecognitionManager.StopListening();
                    if ((bool)speechRateDetection)
                    {
                        speechRateDetection.StopTracking();
                    }
                    speechRecognitionManager.onFinalResultReceived -= OnPhraseCompleted;
                }

                if (currentAnalysisUIConfig.useProsody || currentAnalysisUIConfig.useSpeechRecognition)
                {
                    pitchDetection.onPitchDetected -= OnPitchDetected;
                    pitchDetection.StopTracking();
                    volumeDetector.enabled = false;
                }

                if (currentAnalysisUIConfig.userBodyTracking && AppSettings.Features.VR)
                {
                    // Readings are taken as each tracker stops, in the same way as in
                    // PauseAnalysis, with eye contact again added to the totals.
                    powerPoseDetection.StopTracking();
                    analysisData.powerPoseDuration = powerPoseDetection.GetPowerPoseDuration();
                    headMovementDetection.StopTracking();
                    analysisData.headMovementScore = headMovementDetection.GetHeadMovementAverage();
                    PlayerRigManager.Instance.TrackHandMovement(false);
                    analysisData.normalisedHandAverage = PerformanceAnalysisHelper.AverageHandVelocity();
                    GazeTracking.Instance.StopTracking();
                    analysisData.eyeContactDuration += PerformanceAnalysisHelper.GetEyeContactTime();
                    analysisData.eyeContactTargetCount += PerformanceAnalysisHelper.GetEyeContactedCount();
                    bodyLanguageCalculation.StopTracking();
                    analysisData.closedBodyLanguageDuration = bodyLanguageCalculation.closedBodyLanguageTimer;
                }

                if (currentAnalysisUIConfig.trackParticipation)
                {
                    BSMicrophone.Instance.End();
                    participationDetection.StopTracking();
                }
            }

            analysisInProgress = false;

            // Measurements are posted here; scores are posted later by CalculateAnalysis.
            PostMeasurementsToReporting();
        }

        /// <summary>
        /// Post tracking measurements to the reporting system as an event
        /// This can include information such as pose durations, eyecontact counts etc
        /// </summary>
        private void PostMeasurementsToReporting()
        {
            // duration carries the accumulated responseTime. Each key added to measures below is a
            // different criterion type, since Dictionary.Add throws on a repeated key.
            ReportingEvents.MeasuredEvent evt = new ReportingEvents.MeasuredEvent() {
                duration = analysisData.responseTime,
                measures = new Dictionary<ScoreCriteriaType, object>()
            };

            // Eye contact needs only the VR feature, while head, pose and hand measures also need
            // userBodyTracking.
            if (AppSettings.Features.VR)
            {
                // Add eye contact timing data as an itemised list
                List<KeyValuePair<string, float>> eye_contact_orderedtiming = GazeTracking.Instance.GetOrderedTargetTimings();
                // An empty timing list adds no eye contact entry.
                if (eye_contact_orderedtiming.Count > 0)
                {
                    evt.measures.Add(ScoreCriteriaType.EyeContactTime, new ReportingEvents.EyeContactMeasure() { timings = eye_contact_orderedtiming });
                }

                if (currentAnalysisUIConfig.userBodyTracking)
                {
                    evt.measures.Add(ScoreCriteriaType.HeadMovement, new ReportingEvents.HeadMovementMeasure() { value = analysisData.headMovementScore });
                    evt.measures.Add(ScoreCriteriaType.PowerPose, new ReportingEvents.PoseDetectionMeasure() { value = analysisData.powerPoseDuration, type="power" });
                    // Hand velocity is computed again here rather than read from
                    // analysisData.normalisedHandAverage.
                    evt.measures.Add(ScoreCriteriaType.HandMovementIntensity, new ReportingEvents.HandMovementMeasure() { type = "averageVelocity", value = PerformanceAnalysisHelper.AverageHandVelocity() });
                }
            }
            
            // Voice measurements
            if (currentAnalysisUIConfig.useProsody)
            {
                // The pitch average and deviation, and the volume average, are rounded to whole
                // numbers and sent with their sample counts.
                voiceMetadata.GetPitchVariation(out float averagePitch, out float deviation);
                evt.measures.Add(ScoreCriteriaType.Pitch, new ReportingEvents.VoicePitchMeasure() { deviation = Mathf.RoundToInt(deviation), averagePitch = Mathf.RoundToInt(averagePitch), numSamples = voiceMetadata.GetPitchSamplesCount() });
                evt.measures.Add(ScoreCriteriaType.MicrophoneVolumeAverage, new ReportingEvents.VoiceVolumeMeasure() { value = Mathf.RoundToInt(voiceMetadata.GetAverageVolume()), numSamples = voiceMetadata.GetVolumeSamplesCount() });
            }

            if (currentAnalysisUIConfig.useSpeechRecognition)
            {
                // The report string is not used; only the rounded average and the transcript word
                // count are sent.
                var average = PerformanceAnalysisHelper.AverageWordSpeed(analysisData.transcript, analysisData.responseTime, out string report);
                // note that we are rounding because the models don't know about 0.0 resolution so will html encode floats with a . which the model  blows up about. 
                evt.measures.Add(ScoreCriteriaType.WordSpeed, new ReportingEvents.WordSpeedMeasure() { value = Mathf.RoundToInt(average), wordCount = TextUtils.WordCount(analysisData.transcript) });
            }

            // Without a reporting handler the event is built but not sent.
            if (ReportingManager.Handler != null)
            {
                ReportingManager.Handler.PostEvent(ReportingEvents.Verbs.Measured, currentAnalysisUIConfig.ID, JsonConvert.SerializeObject(evt));
            }
        }

        /// <summary>
        /// Posts one ScoreEvent holding a result for each criterion whose Completed is true; all
        /// others are left out. It reads the statuses set by ProcessScoreCriterias, which
        /// CalculateAnalysis runs first.
        /// </summary>
        private void PostScoresToReporting()
        {
            // Convert the scoring items into actionscore results.
            List<ReportingEvents.ScoreResult> results = new List<ReportingEvents.ScoreResult>();

            foreach (var item in currentAnalysisUIConfig.scoreCriterias)
            {
                if (item.Completed)
                {
                    results.Add(new ReportingEvents.ScoreResult(item));
                }
            }

            // scoreType is always "freeform"; an empty results array is still posted.
            var evt = new ReportingEvents.ScoreEvent() { 
                scoreType = "freeform",
                results = results.ToArray()
            };


            // note that the ID will be the actionid, so the score events use an ID better suited to what is being triggered (ie the action). 
            if (ReportingManager.Handler != null)
            {
                ReportingManager.Handler.PostEvent(ReportingEvents.Verbs.Scored, currentAnalysisUIConfig.ID, JsonConvert.SerializeObject(evt));
            }
        }

        /// <summary>
        /// Grades the criteria in config order. The annotations from each one are dropped here,
        /// though some cases copy them into resultString.
        /// </summary>
        private void ProcessScoreCriterias(AnalysisData analysisData)
        {
            foreach (var item in currentAnalysisUIConfig.scoreCriterias)
            {
                var annotations = "";
                ProcessScoreCriteria(analysisData, item, out annotations);
            }
        }

        /// <summary>
        /// Computes one criterion from analysisData, voiceMetadata, the scenario session state or
        /// the LLM helpers. A case whose input is missing leaves the status and result unchanged.
        /// The LLM cases set Failed when no LLM is usable, and so does the word cloud when its
        /// state is empty. An unlisted type throws ArgumentOutOfRangeException.
        /// </summary>
        private void ProcessScoreCriteria(AnalysisData analysisData, ScoreCriteria scoreCriteria, out string annotations)
        {
            var voiceAlternative = false;

            if (ConfigManager.GetBool("voiceAlternativeInput")) {
                voiceAlternative = true;
            }

            annotations = "";
            //used annotations which is a extra string fed into score criteria if used by a non deterministic scoring index or needs a process

            switch (scoreCriteria.type)
            {
                case ScoreCriteriaType.NameUseCount:
                    if (analysisData.HasTranscript)
                    {
                        // The names to recognise come from a keyword bucket keyed by the
                        // identifiable's ID, and the per-word counts are summed. Example: counts
                        // of 2 and 1 give 3.
                        var key = analysisData.identifiable.ID + "/nameToRecognise";
                        var occurrences = PerformanceAnalysisHelper.CountOccurrencesInKeywordBucket(analysisData.transcript, key);
                        scoreCriteria.resultValue = occurrences.Values.Sum();
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.FillerWordFrequency:
                    if (analysisData.HasTranscript)
                    {
                        // The localised text at ID/parameters lists the filler words or
                        // alternatives to count in the transcript.
                        var parseParameters = Localisation.GetText($"{analysisData.identifiable.ID}/{scoreCriteria.parameters}", true);
                        var numOccurrences = PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives(analysisData.transcript, parseParameters, out annotations);
                        scoreCriteria.resultValue = numOccurrences; //only occurances in transcript for phrases handled in method above
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.EyeContactTime:
                    // Eye contact is scored only in VR and outside voice alternative input,
                    // clamped to the range 0 to 1.
                    if (!voiceAlternative && AppSettings.Features.VR)
                    {
                        scoreCriteria.resultValue = Mathf.Clamp(analysisData.eyeContactDuration / analysisData.responseTime, 0f, 1f);
                        scoreCriteria.resultValue = Mathf.Clamp(PerformanceAnalysisHelper.EyeContactTimeNormalised(analysisData.eyeContactDuration, analysisData.responseTime, out annotations), 0f, 1f);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.Semantic:
                    if (analysisData.HasTranscript)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.CheckSemantic(analysisData.transcript, analysisData.identifiable, currentAnalysisUIConfig, scoreCriteria.parameters, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.PhraseCount:
                    if (analysisData.HasTranscript)
                    {
                        var parsePhrases = Localisation.GetText($"{analysisData.identifiable.ID}/{scoreCriteria.parameters}", true);
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives(analysisData.transcript, parsePhrases, out annotations);
                        // PhraseCount stores the matched annotations in resultString as well as
                        // the count.
                        scoreCriteria.resultString = annotations;
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.MultiBucketsCount:

                    if (analysisData.HasTranscript)
                    {
                        // Only parameters and gradeParameter are passed in; the transcript check
                        // just decides whether the case runs.
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.CountDetectedBuckets(scoreCriteria.parameters, scoreCriteria.gradeParameter);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.OpenBodyLanguage:
                    if (!voiceAlternative && analysisData.HasBodyMotionData)
                    {
                        // A ratio from closed body language time and response time, clamped to the
                        // range 0 to 1.
                        scoreCriteria.resultValue = Mathf.Clamp(PerformanceAnalysisHelper.OpenBodyLanguageTimeNormalised(analysisData.closedBodyLanguageDuration, analysisData.responseTime, out annotations), 0f, 1f);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.HandMovementIntensity:
                    if (!voiceAlternative && analysisData.HasBodyMotionData)
                    {
                        scoreCriteria.resultValue = analysisData.normalisedHandAverage;
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.ResponseDuration:
                    if (!voiceAlternative)
                    {
                        // Response duration is the sum of all start and resume spans, in seconds
                        // of Time.time.
                        scoreCriteria.resultValue = analysisData.responseTime;
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.WordSpeed:
                    if (!voiceAlternative && analysisData.HasTranscript)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.AverageWordSpeed(analysisData.transcript, analysisData.responseTime, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }
                    break;
                case ScoreCriteriaType.PowerPose:
                    if (!voiceAlternative && analysisData.HasPowerPose)
                    {
                        scoreCriteria.resultValue = analysisData.powerPoseDuration;
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.HeadMovement:
                    if (!voiceAlternative && analysisData.HasHeadMovement)
                    {
                        scoreCriteria.resultValue = analysisData.headMovementScore;
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.MicrophoneVolumeParticipation:
                    if (!voiceAlternative)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.GetParticipation(participationDetection, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.Pitch:
                    if (!voiceAlternative && voiceMetadata.pitchTimings != null)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.GetPitchVariation(voiceMetadata, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.GroupEyeContact:
                    if (!voiceAlternative)
                    {
                        // Group eye contact is not scored on Windows or macOS, where the criterion
                        // stays as it was.
                        if (!AppSettings.Platform.Equals(AppSettings.Platforms.WINDOWS) &&
                            !AppSettings.Platform.Equals(AppSettings.Platforms.MACOS))
                        {
                            // The target count is cast before dividing, so the per-segment average
                            // keeps its fraction. Example: 5 targets over 2 segments gives 2.5.
                            // This value is then divided by the eye contact count.
                            scoreCriteria.resultValue = ((float)analysisData.eyeContactTargetCount / analysisData.analysisSessionCount) / PerformanceAnalysisHelper.GetEyeContactCount();
                            scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                        }
                    }

                    break;
                case ScoreCriteriaType.MicrophoneVolumeAverage:
                    if (!voiceAlternative && voiceMetadata.volumeTimings != null)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.GetAverageMicrophoneVolume(voiceMetadata, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.LLMFeedback:
                    // When the scenario has no LLM or its request data disallows use, the
                    // criterion fails at once. Otherwise the helper is left to set status and
                    // result, as this case sets neither.
                    if (!scenarioManager.CurrentScenario.llmAvailable || !scenarioManager.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    PerformanceAnalysisHelper.GetLLMFeedbackResult(scoreCriteria, out annotations);

                    break;
                case ScoreCriteriaType.LLMModelAnswer:
                    if (!scenarioManager.CurrentScenario.llmAvailable || !scenarioManager.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    PerformanceAnalysisHelper.GetLLMModelAnswer(scoreCriteria, out annotations);
                    
                    break;
                
                case ScoreCriteriaType.WordCount:
                    if (analysisData.HasTranscript)
                    {
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.GetWordCount(analysisData.transcript, out annotations);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.StateScore:
                    // A missing state leaves the criterion unchanged; a present one is parsed with
                    // int.Parse as the result.
                    var state = ScenarioManager.Instance.currentSession.GetState(scoreCriteria.parameters);
                    if (state != null)
                    {
                        scoreCriteria.resultValue = int.Parse(state);
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    }

                    break;
                case ScoreCriteriaType.LLMBreakdownCAR:
                    if (!scenarioManager.CurrentScenario.llmAvailable || !scenarioManager.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    PerformanceAnalysisHelper.GetLLMBreakdownCAR(scoreCriteria, out annotations);
                    
                    break;
                case ScoreCriteriaType.LLMBreakdownSTAR:
                    if (!scenarioManager.CurrentScenario.llmAvailable || !scenarioManager.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    PerformanceAnalysisHelper.GetLLMBreakdownSTAR(scoreCriteria, out annotations);
                    
                    break;
                case ScoreCriteriaType.StateWordCloud:
                    // A missing or empty state fails the criterion. Otherwise the state text is
                    // searched for the words listed under ID/parameters, and the matches are kept
                    // in resultString.
                    if (string.IsNullOrEmpty(ScenarioManager.Instance.currentSession.GetState(scoreCriteria.parameters)))
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    
                    var wordCloudState = ScenarioManager.Instance.currentSession.GetState(scoreCriteria.parameters);
                    var parametersWordsToSearch = Localisation.GetText($"{analysisData.identifiable.ID}/{scoreCriteria.parameters}", true);
                    scoreCriteria.resultValue = PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives(wordCloudState, parametersWordsToSearch, out annotations);
                    scoreCriteria.resultString = annotations;
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    
                    break;
                case ScoreCriteriaType.LLMChatAnalysis:
                    if (!scenarioManager.CurrentScenario.llmAvailable || !scenarioManager.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                        break;
                    }

                    PerformanceAnalysisHelper.GetLLMChatAnalysis(scoreCriteria, out annotations);
                    
                    break;
                case ScoreCriteriaType.Transcript:
                    if (analysisData.HasTranscript)
                    {
                        // Transcript is all or nothing: 1 with Completed, or 0 with Failed.
                        scoreCriteria.resultValue = PerformanceAnalysisHelper.TranscriptChatExists(scoreCriteria, out annotations) ? 1 : 0;
                        scoreCriteria.completionStatus = scoreCriteria.resultValue == 1 ? ScoreCriteria.Status.Completed : ScoreCriteria.Status.Failed;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (debugResults)
            {
                Debug.Log($"{scoreCriteria.type}: completed {scoreCriteria.Completed} = {scoreCriteria.resultValue} ({annotations})");
            }
        }

        /// <summary>
        /// Each final result is appended with a trailing space, so phrases stay separated;
        /// CalculateAnalysis strips punctuation later.
        /// </summary>
        private void OnPhraseCompleted(SpeechRecognitionResult result)
        {
            analysisData.transcript += result.Text + " ";
            BSLogger.Log("Transcript updated to: " + analysisData.transcript, BSLogger.LogClassification.Transcript);
        }
        /// <summary>
        /// Samples are stamped with analysisData.responseTime, which changes only when a span
        /// closes, so every sample within one span carries the same time.
        /// </summary>
        private void OnPitchDetected(List<float> pitchList, float db)
        {
            voiceMetadata.AddPitchSample(pitchList, analysisData.responseTime);
            voiceMetadata.AddVolumeSample(db, analysisData.responseTime);
        }
        /// <summary>
        /// Called after Stop. It grades every criterion, posts the scores and, for speech
        /// recognition sessions, totals the grades and clears the keyword state.
        /// </summary>
        public void CalculateAnalysis()
        {
            if (currentAnalysisUIConfig.useSpeechRecognition)
            {
                // Bucket words are cached and the transcript cleaned before grading, which then
                // reads the cleaned transcript.
                PerformanceAnalysisHelper.CacheBucketWords(analysisData.identifiable, currentAnalysisUIConfig);
                // A null transcript becomes empty; otherwise punctuation is stripped.
                analysisData.transcript = string.IsNullOrEmpty(analysisData.transcript) ? "" : TextUtils.StripPunctuation(analysisData.transcript);
                BSLogger.Log("Scenario ID: " + scenarioManager.CurrentScenario.ID + " Graph name: " + StepSequencer.Instance.currentGraph.name + " Transcript: " + analysisData.transcript, BSLogger.LogClassification.Transcript);
            }

            ProcessScoreCriterias(analysisData);

            PostScoresToReporting();

            // The total is computed only for speech recognition sessions; otherwise
            // analysisData.score keeps its earlier value.
            if (currentAnalysisUIConfig.useSpeechRecognition)
            {
                // Example: three criteria with CalculatedGrade 1, 0 and 2 give a score of 3.
                analysisData.score = 0;
                for (int i = 0; i < currentAnalysisUIConfig.scoreCriterias.Length; i++)
                {
                    analysisData.score += currentAnalysisUIConfig.scoreCriterias[i].CalculatedGrade;
                }

                // Clearing the phrases and the keyword cache here means the next session rebuilds
                // them from its own config.
                speechRecognitionManager.ClearPhrases();
                PerformanceAnalysisHelper.keywordCache = null;
            }
        }
    }
}
