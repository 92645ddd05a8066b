/*
 * Runs one spoken or typed response turn inside a scenario timeline. TimelineCR broadcasts entry,
 * calls Initialise, and then takes the typed path or the voice path based on a config flag read
 * once in Awake. The voice path prepares the avatars, camera and UI, then follows the control
 * panel's State from Wait to Countdown to Recording. It records until a stop, silence or the time
 * limit, stores a take with its audio normalised, cleans up, reports the transcript and can save
 * it to session state. The control panel's State is the shared signal read by the coroutines, the
 * remote commands in Invoke and the hard pause handler. SoftPauseAllowed is true before and after
 * the live recording and false while it runs.
 */
using System;
using System.Collections;
using System.Linq;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Avatar = Mibeza.Avatars.Avatar;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace Mibeza
{
 /// <summary>
 /// Serves three roles: a Sequence whose TimelineCR drives the turn, a command receiver for remote
 /// start, stop and skip, and a listener for pause changes.
 /// </summary>
 public class RecordingSequence : Sequence, ICommand,IPausable
    {
        /// <summary>
        /// Configuration for this turn; its recordingTakeData collects every take produced by
        /// either path.
        /// </summary>
        [ReadOnly] public RecordingData recordingData;

        /// <summary>
        /// takeID is stamped onto every take and the report. The two keys are appended to the
        /// recording ID after a slash to build localisation IDs, so an ID of "intro" gives
        /// "intro/recordingTitle".
        /// </summary>
        [ReadOnly] public string takeID, recordingTitleKey = "recordingTitle", typeInPanelTitleKey = "typeInPanelTitle";
        /// <summary>
        /// Sets whether the skip button is visible and whether a remote RecordingSkip command has
        /// any effect.
        /// </summary>
        [ReadOnly] public bool allowSkip;
        /// <summary>
        /// When set, the final transcript is written to session state and the session is saved
        /// locally, on both paths.
        /// </summary>
        [ReadOnly] public bool saveTranscriptToState;
        /// <summary>
        /// State key that receives the transcript when saveTranscriptToState is set.
        /// </summary>
        [ReadOnly] public string transcriptStateKey;
        /// <summary>
        /// Prepares slides in Initialise, swaps to the slides UI and panel after the countdown,
        /// records slide timings and cleans up the screens afterwards.
        /// </summary>
        [ReadOnly] public bool useSlides;
        /// <summary>
        /// Used only as the context field of the reported Said event.
        /// </summary>
        [ReadOnly] public string context;
        /// <summary>
        /// Skips waiting on the panel: after preparation the panel is forced straight into
        /// Recording, with no countdown.
        /// </summary>
        [ReadOnly] public bool immediateStart;
        /// <summary>
        /// Once the panel leaves Wait, forces Recording in place of the floating countdown.
        /// </summary>
        [ReadOnly] public bool skipCountdown;
        /// <summary>
        /// Suppresses the showing and hiding of dialogs only; the waits, state changes and
        /// recording still run.
        /// </summary>
        [ReadOnly] public bool disableUI;
        /// <summary>
        /// With autoStop, RecordCR first records for at least maxSilence seconds. It then ends on a
        /// silence counter that has reached maxSilence, a panel that has left Recording, or the max
        /// response time. The panel only gets auto-stop when immediateStart is also set.
        /// </summary>
        [ReadOnly] public bool autoStop;
        /// <summary>
        /// Seconds, used both as the minimum recording length and as the silence threshold under
        /// autoStop.
        /// </summary>
        [ReadOnly] public float maxSilence;
        
        /// <summary>
        /// Chooses how take audio is processed in RecordCR.
        /// </summary>
        [Serializable]
        public enum NormalizeMode
        {
            /// <summary>
            /// The raw captured clip is stored.
            /// </summary>
            None,
            /// <summary>
            /// Only the new take's clip is normalised.
            /// </summary>
            Single,
            /// <summary>
            /// All takes, the new one included, are normalised together and every stored clip is
            /// replaced.
            /// </summary>
            Group
        }

        /// <summary>
        /// The FormerlySerializedAs attribute lets assets saved under the old field name still load
        /// into this one.
        /// </summary>
        [HideInInspector, FormerlySerializedAs("recordingNormalize")] public NormalizeMode normalizeMode;
        
        /// <summary>
        /// recordingUI is the default voice UI, slidesRecordingUI replaces it in slides mode, and
        /// magicWindowUI prompts the user in gyro mode.
        /// </summary>
        public DialogUI recordingUI, slidesRecordingUI, magicWindowUI;
        /// <summary>
        /// Dialogs for the typed path: an intro panel followed by the entry form.
        /// </summary>
        [SerializeField] private DialogUI typeInInitDialogUI, typeInDialogUI;
        [SerializeField] private ReminderPanelUI reminderPanel;
        /// <summary>
        /// Countdown shown at the intended watcher avatar; the panel state, not this UI, decides
        /// when the countdown ends.
        /// </summary>
        [FormerlySerializedAs("countdownUI")] public CountdownUI floatingCountdownUI;
        [SerializeField] private Button skipRecordingButton;
        
        /// <summary>
        /// Default voice panel, assigned to currentRecordingControlPanel in Awake on the voice path
        /// only.
        /// </summary>
        [FormerlySerializedAs("novrRecordingControlPanel"), SerializeField]
        private RecordingControlPanel recordingControlPanel;
        
        /// <summary>
        /// Becomes the current panel after the countdown when useSlides is set.
        /// </summary>
        [SerializeField]
        private RecordingControlPanel slidesRecordingControlPanel;
        /// <summary>
        /// The panel whose State every coroutine, command and pause handler reads. It stays null on
        /// the typed path, so the command and pause handlers check for null first.
        /// </summary>
        private RecordingControlPanel currentRecordingControlPanel;

        [SerializeField]
        private FreeformTypeInPanelManager freeformTypeInPanelManager;

        [SerializeField]
        private FreeformTypeInFormHandler freeformTypeInFormHandler;

        /// <summary>
        /// Read once in Awake from ConfigManager; true selects the typed path for the whole
        /// lifetime of this component.
        /// </summary>
        private bool voiceAlternativeInput;

        /// <summary>
        /// Static, so it is shared by all instances. It holds only the last typed submission, not
        /// the accumulated transcript.
        /// </summary>
        private static string mostRecentEntryInTranscript = "";

        /// <summary>
        /// Parent searched by child name for the additional controller UI.
        /// </summary>
        [SerializeField]
        private Transform controllerParent;

        #region Events + Delegates

        public delegate void SimpleEventHandler();

        /// <summary>
        /// Raised at the end of either path; on the typed path it fires before the form dialog
        /// hides.
        /// </summary>
        public SimpleEventHandler OnRecordingFinished;

        /// <summary>
        /// Static events shared by all instances and raised on the voice path only. Initialised
        /// fires at its start, Started after listening begins, and Stopped when the recording loop
        /// ends, before listening stops.
        /// </summary>
        public static Action RecordingInitialised;
        public static Action RecordingStarted;
        public static Action RecordingStopped;

        #endregion

        #region Internal Variables and Properties

        /// <summary>
        /// Set in Awake; the watcher, embodied avatar, scenario and speech managers are set in
        /// Initialise, so Initialise must run before either timeline path.
        /// </summary>
        private PlayerRig playerRig;
        private AvatarManager avatarManager;
        private ScreenFade screenFade;
        private PerformanceAnalysisManager performanceAnalysisManager;
        private Avatar[] avatars;
        private Avatar intendedWatcherAvatar;
        private Avatar currentlyEmbodiedAvatar;
        private ScenarioManager scenarioManager;
        private AzureSpeechRecognitionManager speechRecognitionManager;
        private PlayerSlidesRecorder playerSlidesRecorder;

        /// <summary>
        /// This instance seen as ICommand, so registration goes through the interface. It is
        /// registered in Awake and unregistered in both PostTimelineCR and OnDisable.
        /// </summary>
        private ICommand commandReceiver;

        /// <summary>
        /// Compared with zero to tell WaitMagicWindowStart whether to reset the gyro.
        /// </summary>
        private int roundsCompleted;
        /// <summary>
        /// True only when VR is off, the gyro feature is on and the recording data requests a gyro
        /// window.
        /// </summary>
        private bool magicWindowMode;
        /// <summary>
        /// Null until EnableAdditionalUIControllers finds a controller;
        /// DisableAdditionalUIControllers skips hiding while it is null.
        /// </summary>
        private DialogUI currentController;
        
        private DialogUI currentRecordingUI;



        /// <summary>
        /// Joins a typed entry onto any transcript already in the analysis data.
        /// </summary>
        private const string TRANSCRIPT_DELIMITER = " ";
        #endregion

        #region Unity Functions

        /// <summary>
        /// Reads the input mode, caches singletons, selects the UI for that mode and registers for
        /// remote commands.
        /// </summary>
        public void Awake()
        {
            voiceAlternativeInput = ConfigManager.GetBool("voiceAlternativeInput");

            playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            avatarManager = Singleton<AvatarManager>.Instance;
            screenFade = ScreenFade.Active;
            performanceAnalysisManager = Singleton<PerformanceAnalysisManager>.Instance;
            playerSlidesRecorder = FindObjectOfType<PlayerSlidesRecorder>();

            // Only the voice branch assigns the current panel and UI, so both stay null on the
            // typed path.
            if (voiceAlternativeInput)
            {
                SetupTypeInInput();
            }
            else
            {
                SetupVoiceInputUI();
            }

            commandReceiver = this;
            commandReceiver.RegisterCommandReceiver();
        }

        private void SetupVoiceInputUI()
        {
            currentRecordingControlPanel = recordingControlPanel;
            currentRecordingUI = recordingUI;
        }

        private void SetupTypeInInput()
        {
            // Sets a default title, which Initialise replaces with a per-recording title.
            freeformTypeInFormHandler.SetPanelTitleText(Localisation.GetText("dialog/voiceAltInput/panel/default"));
        }

        #endregion

        #region TimelineUnit

        /// <summary>
        /// Resolves this turn's avatars, managers, camera mode, localised text, interjection clips
        /// and slides before either path runs.
        /// </summary>
        private void Initialise()
        {
            // Fills template placeholders in the watcher name from the current session states
            // before the avatar is looked up, so the watcher can depend on earlier choices.
            var moustachedWatcherAvatar = Mustache.Replace(recordingData.intendedWatcherAvatar, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
            intendedWatcherAvatar = avatarManager.GetAvatar(moustachedWatcherAvatar);
            currentlyEmbodiedAvatar = avatarManager.GetCurrentlyEmbodiedAvatar();
            scenarioManager = Singleton<ScenarioManager>.Instance;
            speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            // Computed per run, so a change in the recording data's gyroWindow takes effect on the
            // next run.
            magicWindowMode = AppSettings.Features.VR == false && AppSettings.Features.Gyro && recordingData.gyroWindow;

            avatars = avatarManager.GetActiveAvatars(); ;


            if (voiceAlternativeInput)
            {
                // Both IDs are passed through IDResolver before lookup, unlike the reminder text
                // in ShowReminders.
                freeformTypeInPanelManager.SetInstructions(IDResolver.ResolveLocalisationID(recordingData.ID + "/" + recordingTitleKey));

                var typeInPanelTitleKeyPath = IDResolver.ResolveLocalisationID(recordingData.ID + "/" + typeInPanelTitleKey);
                freeformTypeInFormHandler.SetPanelTitleText(Localisation.GetText(typeInPanelTitleKeyPath));
            }
            else
            {
                currentRecordingControlPanel.SetInstructions(IDResolver.ResolveLocalisationID(recordingData.ID + "/" + recordingTitleKey));
            }

            // Every active avatar gets the interjection clips when the recording data supplies
            // them.
            if (recordingData.interjectionAudioData != null)
            {
                foreach (var avatar in avatarManager.GetActiveAvatars())
                {
                    avatar.LoadInterjectionClips(recordingData.interjectionAudioData);
                }
            }

            // Soft pause stays allowed through preparation; RecordingTimelineCR turns it off once
            // recording or the countdown begins, and cleanup turns it back on.
            AppSettings.SoftPauseAllowed = true;

            // Clearing here means Group normalisation later works only on this run's takes.
            if (recordingData.clearRecordingTakesBeforeRecording)
            {
                recordingData.recordingTakeData.ClearRecordings();
            }

            // Slides come from the user's selected document and are tagged with the recording ID.
            if (useSlides)
            {
                Singleton<SlidesManager>.Instance.PrepareSlidesForScreens(
                    Singleton<SlidesManager>.Instance.GetUserSelectedDocument(), null, false, true, recordingData.ID);
            }
        }

        /// <summary>
        /// Runs the voice flow: prepare, wait for or force Recording, optional countdown, optional
        /// slides swap, record, clean up, then report and save.
        /// </summary>
        private IEnumerator RecordingTimelineCR()
        {
            // Listeners are told before any preparation or UI appears.
            RecordingInitialised?.Invoke();

            yield return PrepareForRecordingCR();

            // Shows the extra controller UI first, then forces Recording without waiting for the
            // user.
            if (immediateStart)
            {
                yield return EnableAdditionalUIControllers();
                currentRecordingControlPanel.OverrideStateToRecording();
                AppSettings.SoftPauseAllowed = false;
            }
            else
            {
                // Waits for the user, or a remote RecordingStart command, to move the panel out of
                // Wait.
                yield return new WaitWhile(() => currentRecordingControlPanel.State == RecordingControlPanel.States.Wait);
            }

            // A Skipped panel bypasses the countdown and RecordCR and goes straight to cleanup, so
            // no take is added.
            if (currentRecordingControlPanel.State != RecordingControlPanel.States.Skipped)
            {
                if (skipCountdown)
                {
                    yield return EnableAdditionalUIControllers();
                    currentRecordingControlPanel.OverrideStateToRecording();
                    AppSettings.SoftPauseAllowed = false;
                }
                else if (!immediateStart)
                {
                    // Soft pause is turned off as the countdown starts rather than when recording
                    // begins.
                    floatingCountdownUI.StartCountdown(intendedWatcherAvatar.transform);
                    AppSettings.SoftPauseAllowed = false;

                    yield return EnableAdditionalUIControllers();
                    // Wait for countdown
                    yield return new WaitWhile(() =>
                        currentRecordingControlPanel.State == RecordingControlPanel.States.Countdown);

                    floatingCountdownUI.StopCountdown();
                }


                // Swaps to the slides UI and panel after the countdown. The new panel gets the
                // same setup flags and is forced to Recording, so RecordCR's loops watch it rather
                // than the default panel.
                if (useSlides)
                {
                    if (!disableUI)
                    {
                        currentRecordingUI.Hide();
                    }

                    currentRecordingUI = slidesRecordingUI;

                    if (!disableUI)
                    {
                        yield return currentRecordingUI.ShowCR();
                    }

                    currentRecordingControlPanel = slidesRecordingControlPanel;

                    currentRecordingControlPanel.Setup(immediateStart, immediateStart && autoStop, skipCountdown);
                    currentRecordingControlPanel.OverrideStateToRecording();
                }

                // Start recording
                yield return RecordCR();
            }

            // Clean up
            yield return ClearUpAfterRecordingCR();

            // The skip is requested only after cleanup, so the UI is hidden and soft pause
            // restored first.
            if (currentRecordingControlPanel.State == RecordingControlPanel.States.Skipped)
            {
                RequestSkip();
            }

            // Sent for skipped turns as well as recorded ones.
            EventsManager.Broadcast(new ActivityEvent { activity = Activity.RecordingVoiceEnded });

            // The report is built only after this fixed 1.5-second delay.
            yield return new WaitForSeconds(1.5f);

            // Send report data
            var analysisData = recordingData.recordingTakeData.recordings?.LastOrDefault()?.analysisData;
            
            if (analysisData != null)
            {
                // A null recording ID is reported as "unknown".
                ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Said, recordingData.ID ?? "unknown", JsonConvert.SerializeObject(new ReportingEvents.SaidEvent
                {
                    locale = AppSettings.CurrentLanguageCode,
                    transcript = analysisData.transcript,
                    transcriptSource = speechRecognitionManager.ID,
                    duration = analysisData.responseTime,
                    take = takeID,
                    context = context
                }));
            }

            // Store on state
            if (saveTranscriptToState)
            {
                // The voice path saves the analysis manager's current transcript, whereas the
                // typed path saves the transcript of its own take.
                Singleton<ScenarioManager>.Instance.currentSession.SetState(transcriptStateKey, Singleton<PerformanceAnalysisManager>.Instance.AnalysisData.transcript);
                Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
            }

            OnRecordingFinished?.Invoke();
        }
        
        /// <summary>
        /// Hides the default recording UI directly, because currentRecordingUI is never assigned on
        /// this path, then runs the intro panel and the form in order.
        /// </summary>
        private IEnumerator TypeInTimelineCR()
        {
            if (!disableUI)
            {
                recordingUI.Hide();
            }
            
            yield return TypeInInitPanelCR();
            yield return TypeInFormPanelCR();
        }
        
        /// <summary>
        /// With disableUI set, the intro panel is skipped completely, including the wait for it to
        /// be completed.
        /// </summary>
        private IEnumerator TypeInInitPanelCR()
        {
            if (!disableUI)
            {
                freeformTypeInPanelManager.Setup();
                yield return typeInInitDialogUI.ShowCR();

                yield return new WaitWhile(() => freeformTypeInPanelManager.Completed == false);
                yield return typeInInitDialogUI.HideCR();
            }
        }

        /// <summary>
        /// Starts analysis, shows the form, waits for submission, then stores the typed text as a
        /// take with no audio or motion.
        /// </summary>
        private IEnumerator TypeInFormPanelCR()
        {
            freeformTypeInFormHandler.Setup();
            EventsManager.Broadcast(new ActivityEvent { activity = Activity.RecordingTypingStarted });
            performanceAnalysisManager.CallAnalysisAction(AnalysisActionType.Start);

            yield return typeInDialogUI.ShowCR();
            // The VR keyboard is set up only after the dialog has finished showing.
            freeformTypeInFormHandler.SetupVRKeyboard();

            // Blocks until the form handler reports Submitted; no time limit applies.
            yield return new WaitWhile(() => freeformTypeInFormHandler.Submitted == false);
            string value = freeformTypeInFormHandler.GetText();
            

            var recording = new RecordingTakes.RecordingTake
            {
                id = takeID,
                analysisData = performanceAnalysisManager.AnalysisData,
                recordedAvatarName = currentlyEmbodiedAvatar?.GetName()
            };
            
            // Appends to any existing transcript with a space, so "hello" followed by typed
            // "world" becomes "hello world".
            if (String.IsNullOrEmpty(recording.analysisData.transcript))
            {
                recording.analysisData.transcript = value;
            }
            else
            {
                recording.analysisData.transcript = recording.analysisData.transcript + TRANSCRIPT_DELIMITER + value;
            }
            // Only this submission is kept, which GetTheMostRecentEntryInTranscript returns.
            mostRecentEntryInTranscript = value;
            BSLogger.Log("Voice Alt Type-In Transcript: " + recording.analysisData.transcript, BSLogger.LogClassification.Info);



            // The take is added before the state save and OnRecordingFinished, so listeners can
            // already see it.
            recordingData.recordingTakeData.AddRecording(recording);
            if (saveTranscriptToState)
            {
                Singleton<ScenarioManager>.Instance.currentSession.SetState(transcriptStateKey, recording.analysisData.transcript);
                Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
            }

            OnRecordingFinished?.Invoke();

            yield return typeInDialogUI.HideCR();
            EventsManager.Broadcast(new ActivityEvent { activity = Activity.RecordingTypingEnded });
        }

        /// <summary>
        /// Returns "" when no entry has been stored or it is empty, and never returns null.
        /// </summary>
        public static string GetTheMostRecentEntryInTranscript()
        {
            if (String.IsNullOrEmpty(mostRecentEntryInTranscript))
            {
                return "";
            }
            else
            {
                return mostRecentEntryInTranscript;
            }
        }

        /// <summary>
        /// Entry point for the timeline: broadcasts entry, runs Initialise, then follows exactly
        /// one input path.
        /// </summary>
        protected override IEnumerator TimelineCR()
        {
            EventsManager.Broadcast(new ActivityEvent { activity = Activity.RecordingSequenceEntered });
            Initialise();

            if (voiceAlternativeInput)
            {
                yield return TypeInTimelineCR();
            }
            else
            {
                yield return RecordingTimelineCR();
            }
        }

        #region Record CR

        /// <summary>
        /// Should prepare microphone, avatar, camera, ui etc
        /// </summary>
        /// <returns></returns>
        private IEnumerator PrepareForRecordingCR()
        {
            // Only a warning; preparation continues even while the recogniser is still listening.
            if (speechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Listening)
            {
                Debug.LogWarning("Speech recorder is already listening!");
            }

            // This first look-at happens before the camera moves; the second pass below also turns
            // on listening behaviour.
            if (recordingData.lookAtUser)
            {
                foreach (var avatar in avatars)
                {
                    avatar.LookAt(playerRig.eyeTarget);
                }
            }

            // In magic-window mode, waits for the user to find the watcher with the gyro before
            // the UI appears.
            if (magicWindowMode)
            {
                yield return WaitMagicWindowStart(roundsCompleted == 0, intendedWatcherAvatar.gazeTarget);
            }
            else if (AppSettings.Features.VR == false)
            {
                if (recordingData.recordCameraInstruction.IsAssigned())
                {
                    Singleton<CameraDirector>.Instance?.PlayCameraInstruction(recordingData.recordCameraInstruction);
                }
                else if (recordingData.skipFraming == false)
                {
                    playerRig.CameraController?.FrameAvatarsUsingFOV(
                        Singleton<AvatarManager>.Instance.GetActiveAvatars(), true);

                    if (recordingData.recordingFOV != 0f)
                    {
                        // No support for watching yourself
                        var mustachedAvatarName = Mustache.Replace(recordingData.intendedWatcherAvatar,
                            Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                        
                        playerRig.CameraController?.LookAt(avatarManager.GetAvatar(mustachedAvatarName),
                            recordingData.recordingFOV);
                    }
                }
            }

            // Only activates the UI object here; the animated show comes last, after positioning.
            if (!disableUI)
            {
                currentRecordingUI.gameObject.SetActive(true);
            }

            // Passes immediateStart, auto-stop only when immediateStart is also set, and
            // skipCountdown.
            currentRecordingControlPanel.Setup(immediateStart, immediateStart && autoStop, skipCountdown);

            // The skip button's visibility follows allowSkip on every run.
            skipRecordingButton.gameObject.SetActive(allowSkip);

            // Without an embodied avatar, preparation ends here: positioning, reminders, listening
            // behaviour and the UI show are skipped, but the timeline still goes on to wait and
            // record.
            if (!currentlyEmbodiedAvatar)
            {
                Debug.LogError("No user avatar available to record");
                yield break;
            }

            // Set UI position to be between user eyes and avatar head.
            if (AppSettings.Features.VR)
            {
                // In VR the UI is placed between the user's eyes and the watcher unless the
                // unresolved watcher name is "user".
                if (recordingData.intendedWatcherAvatar != "user")
                {
                    PositionHelper.BetweenAndBelow(currentRecordingUI.transform, Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget, intendedWatcherAvatar.transform);
                }
            }
            else
            {
                // Outside VR the user's avatar is set to idle with IK on for the recording.
                currentlyEmbodiedAvatar?.Animate(AvatarAnimation.Idle);
                currentlyEmbodiedAvatar?.SetIK(true);
            }

            ShowReminders();

            // Avatar must look at user
            if (recordingData.lookAtUser)
            {
                foreach (var avatar in avatars)
                {
                    avatar.SetListeningToUserBehaviour(true);
                    avatar.LookAt(playerRig.eyeTarget);
                }
            }
            
            if (!disableUI)
            {
                yield return currentRecordingUI.ShowCR();
            }
        }

        /// <summary>
        /// Should record the user
        /// </summary>
        /// <returns></returns>
        protected IEnumerator RecordCR()
        {
            // Start listen state.
            currentRecordingUI.GetComponentInChildren<RecordingMeterUI>().StartTimer(recordingData.maxResponseTime);
            // Analysis, speech capture with a full recording, avatar motion and slide timings all
            // start before the loop timer.
            performanceAnalysisManager.CallAnalysisAction(AnalysisActionType.Start);
            // Turned off again at the end of cleanup, after waiting for the recognition result.
            speechRecognitionManager.KeepFullRecording = true;
            speechRecognitionManager.StartListening();
            currentlyEmbodiedAvatar?.avatarRecorder?.StartRecording();
            
            if (useSlides)
            {
                playerSlidesRecorder.StartRecording();
            }
            
            RecordingStarted?.Invoke();

            EventsManager.Broadcast(new ActivityEvent { activity = Activity.RecordingVoiceStarted });
            
            // Wait until recording state changes to finished recording.
            float startRecordingTime = Time.time;
            // Both loops read elapsed time from frame starts, so the durations are checked once
            // per frame.
            float recordingDuration = 0f;
            // For example, with maxSilence 2 and maxResponseTime 30, the first loop records at
            // least 2 s. The second then stops on 2 s of silence, a panel that leaves Recording,
            // or 30 s in total.
            if (autoStop)
            {
                // Wait at least the min time
                while (recordingDuration < maxSilence)
                {
                    recordingDuration = Time.time - startRecordingTime;
                    yield return null;
                }

                while (true)
                {
                    // Check for silence
                    if (!(Singleton<BSMicrophone>.Instance.SilenceCounter < maxSilence)
                        || currentRecordingControlPanel.State != RecordingControlPanel.States.Recording)
                    {
                        break;
                    }

                    // Check max time
                    if (recordingDuration < recordingData.maxResponseTime)
                    {
                        recordingDuration = Time.time - startRecordingTime;
                        yield return null;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Without autoStop, recording ends only when the panel leaves Recording, through
                // the user, a RecordingStop command or a hard pause, or when the max response time
                // is reached.
                while (currentRecordingControlPanel.State == RecordingControlPanel.States.Recording
                    && recordingDuration < recordingData.maxResponseTime)
                {
                    recordingDuration = Time.time - startRecordingTime;
                    yield return null;
                }
            }

            // The response time is updated before listening stops and before the take reads
            // AnalysisData.
            performanceAnalysisManager.UpdateResponseTime();
            RecordingStopped?.Invoke();

            // Stop listen state.
            speechRecognitionManager.StopListening();
            currentlyEmbodiedAvatar?.avatarRecorder?.StopRecording();
            
            if (useSlides)
            {
                playerSlidesRecorder.StopRecording();
            }

            // Enter recording
            
            var recording = new RecordingTakes.RecordingTake
            {
                id = takeID,
                motion = currentlyEmbodiedAvatar?.avatarRecorder?.Recording,
                analysisData = performanceAnalysisManager.AnalysisData,
                recordedAvatarName = currentlyEmbodiedAvatar?.GetName(),
                voiceRecording = Singleton<PerformanceAnalysisManager>.Instance.VoiceMetadata,
                slideTimingsSession = useSlides ? playerSlidesRecorder.slideTimingsSession : null
            };

            // Determine normalize mode and process audio
            switch (normalizeMode)
            {
                case NormalizeMode.None:
                    recording.audioRecording = speechRecognitionManager.AudioRecording;
                    recordingData.recordingTakeData.AddRecording(recording);
                    break;
                case NormalizeMode.Single:
                    recording.audioRecording = AudioUtility.Normalize(speechRecognitionManager.AudioRecording);
                    recordingData.recordingTakeData.AddRecording(recording);
                    break;
                case NormalizeMode.Group:
                    recording.audioRecording = speechRecognitionManager.AudioRecording;
                    recordingData.recordingTakeData.AddRecording(recording);

                    // Normalize group of takes
                    var processedAudio = AudioUtility.Normalize(
                        recordingData.recordingTakeData.recordings.Select(r => r.audioRecording).ToArray());
                    for (int i = 0; i < recordingData.recordingTakeData.recordings.Count; i++)
                    {
                        recordingData.recordingTakeData.recordings[i].audioRecording = processedAudio[i];
                    }

                    break;
                default:
                    // Any value outside the three defined modes throws here, after recording has
                    // already stopped.
                    throw new ArgumentOutOfRangeException();
            }

            BSLogger.Log(
                $"User said, in AzureManager: {speechRecognitionManager.debugTranscript}, " +
                $"in analysisData: {performanceAnalysisManager.AnalysisData.transcript} in the intervention for {(Time.time - startRecordingTime)}",
                BSLogger.LogClassification.Step);

            // THIS MUST BE AT THE END
            yield return DisableAdditionalUIControllers();
        }

        /// <summary>
        /// Clean up everything that needs cleaning after recording
        /// </summary>
        /// <returns></returns>
        protected IEnumerator ClearUpAfterRecordingCR()
        {
            // Undoes the listening behaviour set in preparation, for every active avatar.
            foreach (var avatar in avatars)
            {
                avatar.SetListeningToUserBehaviour(false);
            }

            // Outside magic-window mode, a post-record camera instruction takes priority over
            // looking back at the watcher's head.
            if (magicWindowMode == false)
            {
                if (recordingData.postRecordCameraInstruction.IsAssigned())
                {
                    Singleton<CameraDirector>.Instance?.PlayCameraInstruction(recordingData.postRecordCameraInstruction);
                }
                else if (recordingData.skipFraming == false)
                {
                    playerRig.CameraController?.LookAt(intendedWatcherAvatar.HeadTransform.position);
                }
            }

            HideReminders();
            if (!disableUI)
            {
                yield return currentRecordingUI.HideCR();
            }

            // Restores a 60-degree field of view after WaitMagicWindowStart narrowed it to 45.
            if (magicWindowMode)
            {
                playerRig.CameraController?.SetFOV(60f);
            }

            // Repeats the post-record camera step with explicit LookAt arguments when neither VR
            // nor gyro is enabled.
            if (AppSettings.Features.VR == false && AppSettings.Features.Gyro == false)
            {
                if (recordingData.postRecordCameraInstruction.IsAssigned())
                {
                    Singleton<CameraDirector>.Instance?.PlayCameraInstruction(recordingData.postRecordCameraInstruction);
                }
                else if (recordingData.skipFraming == false)
                {
                    playerRig.CameraController?.LookAt(intendedWatcherAvatar.HeadTransform.position,
                        60f,
                        7f);
                }
            }

            // Waits up to about 3 seconds for recognition to reach Completed. The first yield
            // comes before the decrement, so a recogniser that never completes ends the wait after
            // roughly 3 seconds, and the log then shows its state.
            float waitForResponse = 3;
            while (waitForResponse > 0 && speechRecognitionManager.State != AzureSpeechRecognitionManager.ListeningState.Completed)
            {
                yield return null;
                waitForResponse -= Time.deltaTime;
            }
            BSLogger.Log($"Response wait complete. SpeechRecognition = {speechRecognitionManager.State} - In time: {3 - waitForResponse}", BSLogger.LogClassification.Info);

            speechRecognitionManager.KeepFullRecording = false;

            if (useSlides)
            {
                Singleton<SlidesManager>.Instance.CleanUpScreens();    
            }
            
            // Soft pause is allowed again once recording has fully ended.
            AppSettings.SoftPauseAllowed = true;
        }

        
        protected override IEnumerator PostTimelineCR()
        {
            // Unregisters before the base post-timeline work; OnDisable also unregisters.
            commandReceiver.UnregisterCommandReceiver();
            return base.PostTimelineCR();
        }

        #endregion
        #endregion

        #region Magic Window

        /// <summary>
        /// Fades out, aims the camera at the target and hands control to the gyro. After fading
        /// back in it waits for the target to stay visible for 2 seconds without a break, or for
        /// the user to select the magic-window UI.
        /// </summary>
        private IEnumerator WaitMagicWindowStart(bool firstTime, BSGazeTarget target)
        {
            yield return screenFade.FadeOutCR();

            var cameraController = playerRig.CameraController;
            cameraController.LookAt(target.Position, 60f, 7f);
            cameraController.SetUserControlMode(CameraControlMode.Gyro);

            // Only on the first round, the gyro is reset after a 0.2-second wait.
            if (firstTime)
            {
                yield return new WaitForSeconds(.2f);
                playerRig.ResetGyro();
            }

            bool userSkipped = false;
            if (!disableUI)
            {
                magicWindowUI.Show();
            }

            // The selection handler is assigned even when disableUI hides the UI.
            magicWindowUI.onSelection = _ => { userSkipped = true; };

            yield return screenFade.FadeInCR();

            var targetVisibleTimer = 0f;

            // The timer resets whenever the target leaves view, so 1.5 s of visibility followed by
            // one unseen frame starts the count again from 0.
            while (targetVisibleTimer < 2f && userSkipped == false)
            {
                if (target.IsVisibleFromCamera(playerRig.camera))
                {
                    targetVisibleTimer += Time.deltaTime;
                }
                else
                {
                    targetVisibleTimer = 0;
                }

                yield return null;
            }

            if (!disableUI)
            {
                yield return magicWindowUI.HideCR();
            }

            // A found target keeps gyro control at a 45-degree field of view; a skip disables user
            // control and aims the camera for the user.
            if (userSkipped == false)
            {
                cameraController.SetFOV(45f);
            }
            else
            {
                cameraController.SetUserControlMode(CameraControlMode.None);
                cameraController.LookAt(target.Position, 45f,
                    7f);
            }
        }

        #endregion

        #region Reminders

        /// <summary>
        /// Does nothing when the recording data turns reminders off, matching ShowReminders.
        /// </summary>
        private void HideReminders()
        {
            if (!recordingData.showReminders)
            {
                return;
            }

            reminderPanel.Hide();
        }

        /// <summary>
        /// Fills the reminder text from the recording ID plus "/reminderPanel/text", then places
        /// the panel near the watcher's head or on a named display screen.
        /// </summary>
        private void ShowReminders()
        {
            if (!recordingData.showReminders)
            {
                return;
            }

            reminderPanel.Populate(Localisation.GetText(recordingData.ID + "/reminderPanel/text"));

            // With no anchor, the panel's grandparent transform is moved to the watcher's head and
            // turned toward the main camera.
            if (string.IsNullOrEmpty(recordingData.remindersAnchor))
            {
                reminderPanel.transform.parent.parent.position = intendedWatcherAvatar.HeadTransform.position;
                PositionHelper.UIBillboard(reminderPanel.transform.parent.parent, Camera.main.transform);
            }
            else
            {
                var displayScreens = FindObjectsOfType<WorldSpaceDisplayScreen>();
                // Every display screen whose name equals the anchor receives the canvas, so
                // duplicate names each get it.
                foreach (var displayScreen in displayScreens)
                {
                    if (displayScreen.GetName() == recordingData.remindersAnchor)
                    {
                        displayScreen.SetUI(reminderPanel.GetComponent<Canvas>());
                    }
                }
            }

            reminderPanel.gameObject.SetActive(true);
            reminderPanel.Show();
        }

        #endregion

        /// <summary>
        /// Does nothing unless the current analysis UI config enables extra controllers. Otherwise
        /// it finds the child named in the config, with "_VR" appended in VR, so a name of X
        /// becomes X_VR.
        /// </summary>
        private IEnumerator EnableAdditionalUIControllers()
        {
            if (!performanceAnalysisManager.currentAnalysisUIConfig.enableAdditionalControllerUI)
            {
                yield break;
            }

            var name = AppSettings.Features.VR ? performanceAnalysisManager.currentAnalysisUIConfig.controllerName + "_VR" : performanceAnalysisManager.currentAnalysisUIConfig.controllerName;

            currentController = controllerParent.Find(name).GetComponent<DialogUI>();
            
            if (!disableUI)
            {
                yield return currentController.ShowCR();
            }
        }

        /// <summary>
        /// Skips hiding when the config disables extra controllers or none was found this run.
        /// </summary>
        private IEnumerator DisableAdditionalUIControllers()
        {
            if (!performanceAnalysisManager.currentAnalysisUIConfig.enableAdditionalControllerUI || currentController == null)
            {
                yield break;
            }

            if (!disableUI)
            {
                yield return currentController.HideCR();
            }
        }

        public void OnSoftPauseStateChange(bool state)
        {
            
        }

        /// <summary>
        /// Stops an active recording on any hard-pause change, whether pausing or resuming, which
        /// ends RecordCR's manual loop.
        /// </summary>
        public void OnHardPauseStateChange(bool state)
        {
            if (currentRecordingControlPanel != null && currentRecordingControlPanel.State == RecordingControlPanel.States.Recording)
            {
                currentRecordingControlPanel.StopRecording();
            }
        }

        private void OnDisable()
        {
            commandReceiver.UnregisterCommandReceiver();
        }

        /// <summary>
        /// Maps remote commands onto panel states; the null checks make start and stop no-ops on
        /// the typed path.
        /// </summary>
        public void Invoke(Command command)
        {
            switch (command)
            {
                case Command.RecordingStart:
                {
                    // Forces Recording from any other state, including Wait or Countdown.
                    if (currentRecordingControlPanel != null && currentRecordingControlPanel.State != RecordingControlPanel.States.Recording)
                    {
                        currentRecordingControlPanel.OverrideStateToRecording();
                    }
                }
                    break;
                case Command.RecordingStop:
                {
                    // Stop takes effect only while the panel is recording.
                    if (currentRecordingControlPanel != null && currentRecordingControlPanel.State == RecordingControlPanel.States.Recording)
                    {
                        currentRecordingControlPanel.OverrideStateToStopped();
                    }
                }
                    break;
                case Command.RecordingSkip:
                {
                    // Remote skip of the recording is honoured only when allowSkip is set; a typed
                    // turn has no recording panel, so it skips the step on the next frame, as a
                    // skipped recording does. SkipNode skips regardless.
                    if (allowSkip && voiceAlternativeInput)
                    {
                        // The string and delay overload resolves to Unity's delayed method call,
                        // not to this method's Command overload.
                        Invoke(nameof(RequestSkip), 0f);
                    }
                    else if (allowSkip)
                    {
                        // Marks the panel Skipped; RecordingTimelineCR reads this state to bypass
                        // recording and request a skip after cleanup.
                        currentRecordingControlPanel.SkipRecording();
                    }
                }
                    break;
                case Command.SkipNode:
                {
                    // Requests the skip at once, without cleanup or a check of allowSkip.
                    RequestSkip();
                }
                    break;
            }
        }      
    }
}
