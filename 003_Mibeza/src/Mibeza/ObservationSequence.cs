/*
 * Runs an observation exercise. A scripted scene plays one speech part at a time, and the user
 * flags moments by category, often losing a life per flag. After each round a review table lets
 * the user replay single observations, continue or retry. TimelineCR drives the whole flow:
 * instructions, a countdown, then for each round ObservationRoundCR plays the script. Meanwhile
 * UpdateNextObservation and ChangeCurrentlyPlayingObservationAsync track which observation is
 * live, and input from Update, on-screen buttons or Invoke commands all reaches RaiseFlag.
 * RaiseFlag marks detections and calls UpdateLives, which can open the out-of-lives dialog handled
 * by HandleOutOfLivesUI. These methods coordinate only through shared fields such as
 * currentObservationRound, currentlyPlayingObservation, observing, skip and currentRoundLives, so
 * their order of updates matters.
 */
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza.UI;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.VR;
using System.Collections;
using System.Linq;
using Mibeza.Audio;
using System;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using System.Collections.Generic;
using Sirenix.Utilities;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
    /// <summary>
    /// Sequence subclass whose TimelineCR is the main flow. It also implements ICommand so that
    /// Invoke receives observation commands once Awake has registered it as a command receiver.
    /// </summary>
    public class ObservationSequence : Sequence, ICommand
    {
        /// <summary>
        /// Supplies the rounds, the script, the showInstructions switch and the ID that prefixes
        /// every localisation key built in this class.
        /// </summary>
        public ObservationData observationData;

        [Header("References")]
        public DialogUI briefDialog;
        public DialogUI instructionsVRUI;
        public DialogUI instructionsNoVRUI;
        public AnnotationUI notificationUI;
        public AnnotationUI alreadyIdentified;
        public PopupUI replayUI;
        public DialogUI annotationUI;
        public DialogUI reviewUI;
        public DialogUI outOfLivesUI;
        [SerializeField] private CountdownUI countdownUI;

        [Header("Category References")]
        public PopupUI categorySelectionUI;
        public PopupUI categorySelectionUIVR;
        /// <summary>
        /// The lives fields are filled by SetupObservationUI from whichever observation UI the
        /// round uses. Both text fields are set to the same component, so both animators are the
        /// same parent Animator too.
        /// </summary>
        protected TMP_Text livesText;
        protected TMP_Text livesTextVR;
        protected Animator livesAnimator;
        protected Animator livesAnimatorVR;

        public PopupUI onScreenButtonUI;
        public PopupUI onScreenButtonUIVR;

        [SerializeField] protected ParticleSystem flagRaise;

        /// <summary>
        /// Row icons for the review table: correctIcon marks an observation detected with its right
        /// category, and incorrectIcon marks every other row.
        /// </summary>
        [SerializeField] protected Sprite correctIcon;
        [SerializeField] protected Sprite incorrectIcon;

        private PlayerRig playerRig;
        private ScreenFade screenFade;
        private AvatarManager avatarManager;
        private CameraController cameraController;
        private AudioController audioController;

        /// <summary>
        /// Offset in metres above the talking avatar's head where ShowObservationFlag places the
        /// notification.
        /// </summary>
        private const float flagHeightAboveHead = 0.21f;
        /// <summary>
        /// Used in three places: as the debounce between two flags in RaiseFlag, as how long the
        /// "already identified" message is shown, and as the pause before each round starts.
        /// </summary>
        private const float coolDownTime = 1.5f;

        public Observation CurrentObservation { get { return currentlyPlayingObservation; } }
        /// <summary>
        /// Index into observationData.rounds of the round being played, set by the round loop in
        /// TimelineCR.
        /// </summary>
        private int currentRound;
        /// <summary>
        /// Observation the user can flag right now. It only ever takes the value of
        /// nextObservation, inside ChangeCurrentlyPlayingObservationAsync, often after a delay.
        /// </summary>
        private Observation currentlyPlayingObservation;
        /// <summary>
        /// Observation for the speech part just started; null when that part belongs to none.
        /// </summary>
        private Observation nextObservation;
        /// <summary>
        /// Set by Update when the user clicks during a replay; the replay loop stops after the
        /// current part.
        /// </summary>
        private bool interruptedReplay;
        private bool userAlive = true;
        /// <summary>
        /// Starts at 1 and is replaced only when a round's roundLives is non-zero. A round with
        /// roundLives 0 keeps whatever count the previous round left.
        /// </summary>
        private int currentRoundLives = 1;
        /// <summary>
        /// Once set, the positive sound in UpdateObservationResults does not play again.
        /// </summary>
        private bool spottingListCompleted;
        /// <summary>
        /// True only while replay parts are playing, so Update knows that a mouse press means "stop
        /// the replay".
        /// </summary>
        private bool replaying;
        private Avatar talkingAvatar;
        /// <summary>
        /// True for the length of ObservationRoundCR. Update only takes flag input while it is set,
        /// and HandleUserSkip only accepts a skip while it is set.
        /// </summary>
        private bool observing;
        /// <summary>
        /// Set by HandleUserSkip or by choosing to try again after running out of lives.
        /// ObservationRoundCR polls it to interrupt the current part and leave the part loop.
        /// </summary>
        private bool skip;
        /// <summary>
        /// Set while the out-of-lives dialog is up. The part loop stops reacting to fast-forward
        /// and rewind during that time.
        /// </summary>
        private bool outOfLivesPauseUIOpen;
        private Script script;
        /// <summary>
        /// Wraps the playback of the current speech part, so it can be stopped on forward, rewind
        /// or skip, and unpaused from HandleOutOfLivesUI.
        /// </summary>
        private CoroutineTask task;
        private ObservationRound currentObservationRound;
        /// <summary>
        /// Chosen for each round by SetupObservationUI. A round that is neither categorised nor
        /// neutral does not change it, so it keeps the previous round's UI, or null on the first
        /// round.
        /// </summary>
        private PopupUI observationUI;
        /// <summary>
        /// Set by HandleShortcutRequest from the static shortcut event and cleared before each
        /// part; ObservationRoundCR reads it while a part plays.
        /// </summary>
        private bool forward;
        private bool rewind;
        /// <summary>
        /// Time.time when the round began; a correct flag stores its clickTime relative to this.
        /// </summary>
        private float startPlayTime;
        private CaptionsTarget captionScreen;
        /// <summary>
        /// Holds this object through its ICommand view, so the interface's RegisterCommandReceiver
        /// and UnregisterCommandReceiver calls can be made on it.
        /// </summary>
        private ICommand commandReceiver;
        [SerializeField] private TimeBasedAlternativeController timeBasedAlternativeController;

        public delegate void ObservationEventHandler(Observation activeObservation);
        /// <summary>
        /// Raised for every flag that gets past the pause, lives and cooldown checks, with the live
        /// observation or null.
        /// </summary>
        public ObservationEventHandler OnUserTrigger;
        /// <summary>
        /// Raised only for the first correctly categorised flag on an observation.
        /// </summary>
        public ObservationEventHandler OnCorrectCategoryUserTrigger;
        /// <summary>
        /// Raised when the live observation changes, passing the one that is ending (which may be
        /// null).
        /// </summary>
        public ObservationEventHandler OnObservationComplete;
        public delegate void SimpleEventHandler();
        public SimpleEventHandler OnObservationRoundStart;
        /// <summary>
        /// When true, the Press_ methods ignore every caller except the time-based alternative
        /// popup, and that includes the calls made from Update. Invoke calls RaiseFlag directly and
        /// is not affected.
        /// </summary>
        public bool timeBasedAlternativeControlsOnly;

        /// <summary>
        /// Suffixes appended to observationData.ID to build the localisation keys for the category
        /// button labels.
        /// </summary>
        public const string OBSERVATION_LEFT_CATEGORY = "/observationUI/leftCategory";
        public const string OBSERVATION_RIGHT_CATEGORY = "/observationUI/rightCategory";
        public const string OBSERVATION_SINGLE_CATEGORY = "/observationUI/singleCategory";
        bool onCooldown = false;

        /// <summary>
        /// Review dialog option numbers: 0 retries, 1 continues, and 10 + i replays observation i.
        /// For example, option 12 replays the observation at index 2.
        /// </summary>
        public const int REPLAY_BUTTONS_STARTING_INDEX = 10;
        private const int CONTINUE_BUTTON_INDEX = 1;
        private const int RETRY_BUTTON_INDEX = 0;

        public void FlagButton()
        {
        }

        //////////////// Methods ////////////////
        protected void Awake()
        {
            // Caches the rig and singletons. cameraController is read from playerRig, so the rig
            // has to be fetched first.
            playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            screenFade = ScreenFade.Active;
            avatarManager = Singleton<AvatarManager>.Instance;
            audioController = AudioController.Instance;
            cameraController = playerRig.CameraController;
            // Registering here is paired with the unregister call in PostTimelineCR.
            commandReceiver = this;
            commandReceiver.RegisterCommandReceiver();

            // The captions target is looked up only when captions are enabled. If it is missing,
            // captionScreen stays null, and every later caption call checks for null first.
            if (AppSettings.CaptionsEnabled)
            {
                ScriptTarget captionsTarget = ScriptTarget.Find("CaptionsUI");
                if (!captionsTarget)
                {
                    Debug.LogError("Could not find captions UI.");
                }
                else
                {
                    captionScreen = captionsTarget as CaptionsTarget;
                }
            }

            ProgressionControls.showControls = false;
        }

        /// <summary>
        /// Accepts a skip only while a round is playing. It just raises the skip flag;
        /// ObservationRoundCR then interrupts the animation and ends the part loop.
        /// </summary>
        protected override bool HandleUserSkip()
        {
            if (observing)
            {
                skip = true;

                return true;
            }

            return false;
        }

        protected override IEnumerator TimelineCR()
        {
            // Picks the script for the current language; every speech part, replay and start
            // direction below comes from this copy.
            script = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, observationData.script);

            // Hides the flag notifications and the annotation dialog before anything plays.
            notificationUI.gameObject.SetActive(false);
            alreadyIdentified.gameObject.SetActive(false);
            annotationUI.gameObject.SetActive(false);

            // Without VR, free camera control is turned off. Instructions are then shown only when
            // showInstructions is set and the first round is not categorised. In VR,
            // showInstructions alone decides.
            if (!AppSettings.Features.VR)
            {
                cameraController.SetUserControlMode(CameraControlMode.None);
                
                if(!observationData.rounds[0].categorised && observationData.showInstructions)
                    yield return instructionsNoVRUI.RunCR(Localisation.GetText("INSTRUCTIONS"), Localisation.GetText("INSTRUCTIONS_OBSERVATION_PC"), "", "");
            }
            else if (observationData.showInstructions)
            {
                yield return instructionsVRUI.RunCR(Localisation.GetText("INSTRUCTIONS"),Localisation.GetText("INSTRUCTIONS_OBSERVATION_VR"), "", "");
            }

            // Attempt loop with no end condition. It exits only when the final review choice is
            // not Retry. retries counts attempts, so the reported attempt number is retries + 1.
            for (int retries = 0; ; retries++)
            {
                // Each attempt rebuilds the scene: buttons re-enabled, avatars set up from the
                // script, start camera played, start triggers initialised and characters posed.
                ChangeNonVRButtonsState(true);
                avatarManager.SetupAvatarsFromScript(script);
                Singleton<CameraDirector>.Instance.PlayCameraInstruction(script.startCameraInstruction);
                if (script.startTriggers != null && script.startTriggers.Length > 0)
                {
                    for (int i = 0; i < script.startTriggers.Length; i++)
                    {
                        TriggerManager.InitTrigger(script.startTriggers[i]);
                    }
                }
                
                ResetCharacters();

                bool countDownComplete = false;
                // The countdown finishes through a callback. The local flag turns that callback
                // into a condition the coroutine can wait on.
                countdownUI.StartCountdown(null, delegate
                {
                    countDownComplete = true;
                });

                yield return new WaitWhile(delegate { return !countDownComplete; });
                
                for (int roundIndex = 0; roundIndex < observationData.rounds.Length; roundIndex++)
                {
                    currentRound = roundIndex;

                    currentObservationRound = observationData.rounds[currentRound];
                    // Clears detections so a retried round is scored from scratch.
                    foreach (var observation in currentObservationRound.observations)
                    {
                        observation.detected = false;
                    }

                    SetupObservationUI();

                    if (observationUI != null)
                    {
                        observationUI.gameObject.SetActive(true);

                    }

                    if(currentObservationRound.roundLives != 0)
                        currentRoundLives = currentObservationRound.roundLives;

                    // Called with Neutral only to refresh the counter text and pulse it. It
                    // returns at once for rounds without lives.
                    UpdateLives(Observation.CategoryEnum.Neutral);

                    // The observation UI is only shown for categorised or neutral-button rounds;
                    // plain rounds take flags by clicking anywhere.
                    if (currentObservationRound.categorised || currentObservationRound.showNeutralButton)
                        observationUI.Show();

                    // Waits the cooldown, then holds while soft-paused, before the round plays.
                    yield return new WaitForSeconds(coolDownTime);
                    yield return new WaitWhile(()=>AppSettings.SoftPaused);

                    yield return ObservationRoundCR(currentObservationRound);

                    // After the round hide the observation UI
                    if ((AppSettings.CaptionsEnabled && (captionScreen != null)))
                    {
                        captionScreen.HideCaptions();
                    }

                    //If round was categorised the observation UI is already visible. Otherwise it was turned visible before the round started.
                    if (currentObservationRound.categorised && observationUI != null || currentObservationRound.showNeutralButton)
                    {
                        yield return observationUI.HideCR();
                    }

                    // Optional dialog before the analysis. Choosing option 0 reports the
                    // "skipAnalysisOption" exit to nodeOwner, and this coroutine still goes on to
                    // the review loop below.
                    if (currentObservationRound.preAnalysisPopup)
                    {
                        string locBase = observationData.ID + "/preAnalysisPopup/";
                        briefDialog.PopulateWithLocalisationIDs(locBase + "header", locBase + "text", locBase + "button1", locBase + "button2");
                        yield return briefDialog.ShowCR();
                        yield return new WaitUntil(() => briefDialog.SelectionMade);
                        yield return briefDialog.HideCR();
                        if (briefDialog.SelectedOption == 0)
                        {
                            //User skipped observation.
                            nodeOwner.OnExit("skipAnalysisOption");
                        }
                    }
                    
                    // Review loop. Each pass clears skip and soft pause, rebuilds the results
                    // table and saves the results again. It ends on Continue or Retry; any other
                    // option replays one observation and comes back.
                    while (true)
                    {
                        skip = false;
                        AppSettings.SoftPaused = false;
                        CreateResultsFromObservationRound(currentObservationRound);
                        SaveResultsInSession(retries);

                        yield return reviewUI.RunCR();

                        if (reviewUI.SelectedOption == CONTINUE_BUTTON_INDEX || reviewUI.SelectedOption == RETRY_BUTTON_INDEX)
                        {
                            break;
                        }
                        else
                        {
                            // Turns the option number into an observation index; option 11 replays
                            // observation 1.
                            yield return ReplayObservation(currentObservationRound, reviewUI.SelectedOption - REPLAY_BUTTONS_STARTING_INDEX);
                        }
                    }
                }

                // Only the review choice from the last round is checked here. Retry in an earlier
                // round just ends that round's review, while Retry in the last round restarts
                // every round.
                if(reviewUI.SelectedOption != RETRY_BUTTON_INDEX)//If Continue has been pressed
                    break;
            }
        }

        /// <summary>
        /// Undoes sequence-wide settings: re-allows soft pause, resets the camera and unregisters
        /// the command receiver before the base post-timeline step.
        /// </summary>
        protected override IEnumerator PostTimelineCR()
        {
            AppSettings.SoftPauseAllowed = true;

            Singleton<CameraDirector>.Instance.ResetCamera();
            commandReceiver.UnregisterCommandReceiver();
            return base.PostTimelineCR();
        }

        public override bool AllowUserSkip()
        {
            return true;
        }

        /// <summary>
        /// Central handler for every flag, whatever its source. It is ignored while soft-paused,
        /// with no lives left, or during the cooldown. Otherwise it judges the flag against the
        /// live observation, records a first correct detection, takes a life and starts the
        /// cooldown.
        /// </summary>
        private void RaiseFlag(Observation.CategoryEnum category)
        {
            BSLogger.Log("Raise Flag called: " + currentRoundLives, BSLogger.LogClassification.Info);


            // At zero lives flags do nothing, which is what keeps the counter from going below
            // zero.
            if (AppSettings.SoftPaused || currentRoundLives == 0)
                return;

            if (onCooldown)
                return;

            // Blocks further flags until ReleaseFlagTrigger clears this 1.5 s later.
            onCooldown = true;

            bool removeLive = true;
            //If the user get's it wrong:
            if (currentlyPlayingObservation == null || category != currentlyPlayingObservation.category)
            {
                audioController.PlayUI(UISounds.IncorrectObservation);
            }
            //If the user spots it more than once
            else if (currentlyPlayingObservation.detected)
            {
                alreadyIdentified.Display(Localisation.GetText("observation/alreadyIdentified"), coolDownTime);
                removeLive = false;
            }
            //If the user spots the event first time
            else
            {
                audioController.PlayUI(UISounds.CorrectObservation);
            }

            // The generic "FLAGGED" message is only for plain rounds, and it is skipped while the
            // "already identified" message is visible.
            if (!currentObservationRound.showNeutralButton && !currentObservationRound.categorised && !alreadyIdentified.Visible)
                notificationUI.Display(Localisation.GetText("FLAGGED"), 4);

            // Records the first correct detection. clickTime is seconds since the round started,
            // so a flag 12.5 s into the round stores 12.5.
            if (currentlyPlayingObservation != null && !currentlyPlayingObservation.detected && category == currentlyPlayingObservation.category)
            {
                currentlyPlayingObservation.categoryDetected = category;
                currentlyPlayingObservation.detected = true;
                currentlyPlayingObservation.clickTime = Time.time - startPlayTime;

                OnCorrectCategoryUserTrigger?.Invoke(currentlyPlayingObservation);
            }

            OnUserTrigger?.Invoke(currentlyPlayingObservation);

            // Right and wrong flags both cost a life in rounds that use lives or are categorised.
            // Starting with 3 lives, one correct flag and one wrong flag leave 1.
            if ((currentObservationRound.useLives || currentObservationRound.categorised) && removeLive)
                currentRoundLives--;
            
            // Passing the category lets UpdateLives pulse the matching side of the VR counter.
            if(removeLive)
                UpdateLives(category);

            BSLogger.Log(string.Format("User raised flag on observation {0} and now has {1}out of {2}",
                observationData.ID, currentRoundLives, currentObservationRound.MaxScore()), BSLogger.LogClassification.Step);

            StartCoroutine(ReleaseFlagTrigger());
        }

        private IEnumerator ReleaseFlagTrigger()
        {
            yield return new WaitForSeconds(coolDownTime);
            onCooldown = false;
        }

        /// <summary>
        /// Replays one observation after the round. replayResponse decides whether its speech parts
        /// are played again from section 0 (Script), whether an explanation popup follows (Popup),
        /// or both. Any viewpoint or camera change is undone at the end.
        /// </summary>
        private IEnumerator ReplayObservation(ObservationRound round, int index)
        {
            bool triggeredReplayAlready = currentObservationRound.replayResponse == ObservationRound.ReplayResponse.Script || currentObservationRound.replayResponse == ObservationRound.ReplayResponse.ScriptAndPopup;
            bool showPopup = currentObservationRound.replayResponse == ObservationRound.ReplayResponse.Popup || currentObservationRound.replayResponse == ObservationRound.ReplayResponse.ScriptAndPopup;

            Observation observationToReplay = round.observations[index];
            bool hasChangedPOV = false;
            Avatar userAvatar = avatarManager.GetUserAvatar();

            bool useReplayCameraDirection = observationToReplay.useReplayCameraDirection;
            CameraInstruction replayCameraDirection = observationToReplay.replayCameraDirection;

            if (triggeredReplayAlready)
            {
                ScriptSection replaySection = script.sections[0]; //Replays are only allowed from section 0
                // Playback starts from the first speech part listed for the observation, looked up
                // by ID in section 0.
                int partIndexToPlayFrom = replaySection.GetIndexByID(observationToReplay.speechPartIDs[0]);

                Avatar avatarToLookAt = null;
                // A non-empty replayPoV makes the replay play from that avatar's viewpoint, unless
                // the observation has its own replay camera direction.
                bool changePoV = observationToReplay.replayPoV != "";
                replaying = false;

                if (changePoV && !useReplayCameraDirection)
                {
                    yield return screenFade.FadeOutCR(0.5f);
                    avatarToLookAt = avatarManager.GetAvatar(observationToReplay.replayPoV);
                    avatarToLookAt.Animate(AvatarAnimation.Idle);
                    playerRig.SwitchToAvatarsPoV(avatarToLookAt, PlayerRig.PoVMode.PoVOnly);
                    cameraController?.LookAt(avatarManager.GetAvatar(replaySection.parts[partIndexToPlayFrom].character));
                    hasChangedPOV = true;
                    yield return screenFade.FadeInCR(0.5f);
                }

                yield return ShowReplayUICR();
                int preRoll = observationToReplay.replayPreroll;
                int replayLength = 0;
                // Counts how many listed parts follow each other in the script. For parts at
                // indices 4, 5, 6 and 9, the loop counts 4→5 and 5→6, stops at 6→9, and the +1
                // below makes 3, so only parts 4 to 6 play.
                for (int i = 0; i < observationToReplay.speechPartIDs.Length - 1; i++)
                {
                    if (replaySection.GetIndexByID(observationToReplay.speechPartIDs[i]) + 1 != 
                        replaySection.GetIndexByID(observationToReplay.speechPartIDs[i + 1]))
                        break;
                    replayLength++;
                }

                replayLength += 1;//Add one to compensate for last part not counted in the loop above

                // Clamps the preroll at the first part: a speech part at index 1 with a preroll of
                // 3 starts at 0 with a preroll of 1.
                preRoll = Mathf.Min(preRoll, partIndexToPlayFrom);
                // With the first part at index 4 and a preroll of 2, playback starts at index 2
                // and plays 2 + 3 = 5 parts, indices 2 to 6.
                partIndexToPlayFrom -= preRoll;

                // Short pause after the replay UI. replaying is then set so Update can let a mouse
                // click interrupt the replay.
                yield return new WaitForSeconds(.8f);
                replaying = true;
                interruptedReplay = false;
                // Plays the preroll parts, then the observation's own parts.
                for (int i = 0; i < preRoll + replayLength; i++)
                {
                    SpeechPart part = replaySection.parts[partIndexToPlayFrom++];

                    // A replay camera direction replaces the default of turning the user's avatar
                    // towards each speaker. It also marks the viewpoint as changed, so the camera
                    // gets restored afterwards.
                    if (useReplayCameraDirection)
                    {
                        if (replayCameraDirection.IsAssigned())
                        {
                            hasChangedPOV = true;
                            Singleton<CameraDirector>.Instance.PlayCameraInstruction(replayCameraDirection);
                        }
                        else
                        {
                            Debug.LogWarning("make sure you set camera direction in the observation round for '" + observationToReplay.description + "'");
                        }
                    }
                    else
                    {
                        userAvatar.LookAt(avatarManager.GetAvatar(part.character));
                    }

                    // Camera directions inside the parts are honoured only when the replay
                    // switched viewpoint.
                    bool ignoreCameraDirections = !changePoV;

                    yield return Singleton<AnimationManager>.Instance.PlayPart(part, ignoreCameraDirections, replaySection);

                    if (interruptedReplay)
                        break;
                }
                replaying = false;
            }

            if ((AppSettings.CaptionsEnabled && (captionScreen != null)))
            {
                captionScreen.HideCaptions();
            }

            if (showPopup)
            {
                // Uses the observation's "/header" key for the title when it has text; otherwise
                // the bare observation key is the title key.
                if (Localisation.GetText(observationData.ID + "/" + observationToReplay.key + "/header").IsNullOrWhitespace())
                    annotationUI.SetLocalisedText("Title", observationData.ID + "/" + observationToReplay.key);
                else
                    annotationUI.SetLocalisedText("Title", observationData.ID + "/" + observationToReplay.key + "/header");

                annotationUI.SetLocalisedText("Description", observationData.ID + "/" + observationToReplay.key + "/description");

                yield return annotationUI.RunCR();
            }
            
            // Returns the user to their own embodied viewpoint and the start camera, optionally
            // reframes the avatars, and resets the characters, all behind a fade.
            if (hasChangedPOV)
            {
                yield return screenFade.FadeOutCR(0.5f);
                playerRig.SwitchToAvatarsPoV(userAvatar, PlayerRig.PoVMode.Embodied);
                if(currentObservationRound.reframeAvatarsAfterReplay)
                     cameraController?.FrameAvatarsUsingFOV(avatarManager.GetActiveAvatars());
                Singleton<CameraDirector>.Instance.PlayCameraInstruction(script.startCameraInstruction);
                ResetCharacters();
                yield return screenFade.FadeInCR(0.5f);
            }
        }

        /// <summary>
        /// Picks the UI for the round. Categorised rounds get the two-category popup.
        /// Neutral-button rounds get the single on-screen button, labelled with the observation's
        /// single-category text. Any other round leaves observationUI as it was.
        /// </summary>
        private void SetupObservationUI()
        {
            if (currentObservationRound.categorised)
            {
                observationUI = SetupCategorisedPopup();
            }
            else if (currentObservationRound.showNeutralButton && !currentObservationRound.categorised)
            {
                //This is the neural button case for the regular grid UI. "Watch this part closely and flag when you see <observation>" as title of the buttons.
                observationUI = AppSettings.Features.VR ? onScreenButtonUIVR : onScreenButtonUI;
                observationUI.gameObject.GetComponentInChild<TextMeshProUGUI>("singleCategoryText").text = Localisation.GetText(observationData.ID + OBSERVATION_SINGLE_CATEGORY);
            }

            if (observationUI)
            {
                // The lives counter is found by child name "Lives Text". Its parent's Animator is
                // what UpdateLives pulses.
                livesText = livesTextVR = observationUI.gameObject.GetComponentInChild<TMP_Text>("Lives Text");
                livesAnimator = livesText.gameObject.transform.parent.GetComponent<Animator>();
                livesAnimatorVR = livesTextVR.gameObject.transform.parent.GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Prepares the two-category popup. In VR only the two labels are set. Otherwise either the
        /// icon layout or the text layout is kept, following the round's popupDisplayOptions; the
        /// other is hidden, and the lives counter is moved into the kept layout as its second
        /// child.
        /// </summary>
        private PopupUI SetupCategorisedPopup()
        {
            PopupUI observationRoundUI = categorySelectionUI;

            if (AppSettings.Features.VR)
            {
                observationRoundUI = categorySelectionUIVR;
                observationRoundUI.gameObject.GetComponentInChild<TextMeshProUGUI>("leftCategoryText").text = Localisation.GetText(observationData.ID + OBSERVATION_LEFT_CATEGORY);
                observationRoundUI.gameObject.GetComponentInChild<TextMeshProUGUI>("rightCategoryText").text = Localisation.GetText(observationData.ID + OBSERVATION_RIGHT_CATEGORY);
            }
            else
            {
                GameObject iconLayout = observationRoundUI.gameObject.Find("ButtonsLayoutIcon");
                GameObject textLayout = observationRoundUI.gameObject.Find("ButtonsLayoutText");

                GameObject livesCounter = observationRoundUI.gameObject.Find("Lives Counter");

                if (currentObservationRound.categorisedOptions.popupDisplayOptions == ObservationRound.PopupDisplayOptions.Icon)
                {
                    textLayout.SetActive(false);

                    GameObject leftIcon = iconLayout.gameObject.Find("LeftButton").Find("Icon");
                    if(leftIcon != null && currentObservationRound.categorisedOptions.leftIcon != null)
                        leftIcon.GetComponent<Image>().overrideSprite = currentObservationRound.categorisedOptions.leftIcon;
                    GameObject rightIcon = iconLayout.gameObject.Find("RightButton").Find("Icon");
                    if(rightIcon != null && currentObservationRound.categorisedOptions.rightIcon != null)
                        rightIcon.GetComponent<Image>().sprite = currentObservationRound.categorisedOptions.rightIcon;

                    livesCounter.transform.SetParent(iconLayout.transform, false);
                    livesCounter.transform.SetSiblingIndex(1);
                }
                else
                {
                    iconLayout.SetActive(false);

                    GameObject leftText = textLayout.gameObject.Find("LeftButton").Find("Text");
                    if (leftText != null)
                    {
                        leftText.GetComponent<TMP_Text>().text = Localisation.GetText(observationData.ID + OBSERVATION_LEFT_CATEGORY);
                    }
                    GameObject rightText = textLayout.gameObject.Find("RightButton").Find("Text");
                    if (rightText != null)
                    {
                        rightText.GetComponent<TMP_Text>().text = Localisation.GetText(observationData.ID + OBSERVATION_RIGHT_CATEGORY);
                    }

                    livesCounter.transform.SetParent(textLayout.transform, false);
                    livesCounter.transform.SetSiblingIndex(1);
                    
                }
            }

            return observationRoundUI;
        }

        /// <summary>
        /// Shows the replay badge still and then spins it fast while the rewind sound plays. When
        /// the sound ends it slows the spin and schedules the hide two seconds later. That hide
        /// goes through Invoke by method name, so renaming HideReplayUI would stop it being called.
        /// </summary>
        private IEnumerator ShowReplayUICR()
        {
            replayUI.GetComponentInChildren<SimpleRotater>().zSpeed = 0;
            yield return replayUI.ShowCR();
            replayUI.GetComponentInChildren<SimpleRotater>().zSpeed = 1000;//Set the replay icon to spin quickly using its rotator script
            yield return audioController.PlayUI(UISounds.Rewind).Wait();
            replayUI.GetComponentInChildren<SimpleRotater>().zSpeed = -36;//Set the replay icon to slow down using its rotator script
            Invoke("HideReplayUI", 2);
        }

        private void HideReplayUI()
        {
            replayUI.Hide();
        }

        /// <summary>
        /// Plays section 0 of the script for one round, part by part. Before each part it updates
        /// which observation is live. While a part plays it polls for skip, fast-forward and
        /// rewind, and it cleans up input hooks and the live observation at the end.
        /// </summary>
        private IEnumerator ObservationRoundCR(ObservationRound round)
        {
            observing = true;
            userAlive = true;
            // Running out of lives in the previous round took the buttons away; each round has
            // its own lives.
            ChangeNonVRButtonsState(true);
            currentlyPlayingObservation = null;
            nextObservation = null;
            OnObservationRoundStart?.Invoke();
            startPlayTime = Time.time;
            forward = false;
            rewind = false;
            // Subscribes to shortcut requests for the round only; the same handler is removed at
            // the end of the round and in OnDestroy.
            ShortcutController.OnShortcutRequest += HandleShortcutRequest;

            ScriptSection scriptSection = script.sections[0];//sections[0] because in our case we do not cross section with script.
            for (int partIndex = 0; partIndex < scriptSection.parts.Length; partIndex++)
            {
                SpeechPart part = scriptSection.parts[partIndex];

                // ShowObservationFlag places the flag above this avatar.
                talkingAvatar = avatarManager.GetAvatar(part.character);

                // Done before the part starts, so the observation tied to this part becomes the
                // next one straight away.
                UpdateNextObservation(round, part.id);

                forward = false;
                rewind = false;

                task = new CoroutineTask(Singleton<AnimationManager>.Instance.PlayPart(part, !script.ignoreCameraDirections, null));

                // When the out-of-lives dialog is open, one frame passes before polling starts.
                if (outOfLivesPauseUIOpen)
                {
                    yield return null;
                }

                //break when task is done or until skipped
                while (task.Running && !skip)
                {
                    if (!outOfLivesPauseUIOpen)
                    {
                        if (forward)
                        {
                            // Interrupts the animation, waits a frame, then stops the task before
                            // moving to the next part.
                            Singleton<AnimationManager>.Instance.Interrupt();
                            yield return null;
                            task.Stop();
                            break;
                        }
                        else if (rewind)
                        {
                            Singleton<AnimationManager>.Instance.Interrupt();
                            yield return null;
                            task.Stop();
                            // Steps back one part: the loop's ++ follows, so from partIndex 3 this
                            // gives 1 and then 2, and the previous part replays. At part 0 the
                            // value is clamped so part 0 plays again.
                            partIndex -= 2;
                            if (partIndex < 0)
                                partIndex = -1;//There is a partIndex += 1 on every loop so setting this to -1 means the index will be 0 next loop
                            break;
                        }
                    }
                    yield return null;
                }

                // A skip ends the whole round, not just the current part.
                if (skip)
                {
                    Singleton<AnimationManager>.Instance.Interrupt();
                    yield return null;
                    task.Stop();
                    break;
                }

                // With the config flag on, the time-based alternative popup gets a turn after each
                // part, with the current UI, lives and alive state.
                if (ConfigManager.GetBool("timeBasedAlternative"))
                    yield return timeBasedAlternativeController.ShowTimeBasedAlternativePopupCR(observationData, currentObservationRound, 
                        observationUI, captionScreen, userAlive, currentRoundLives);
            }

            ResetAvatarsToWaitingState();
            // Clears the live observation without the usual delay, so OnObservationComplete fires
            // for the last observation before the round ends.
            SetNextObservation(null);
            ChangeCurrentlyPlayingObservationAsync(false);
            skip = false;
            observing = false;
            ShortcutController.OnShortcutRequest -= HandleShortcutRequest;
        }

        /// <summary>
        /// Posts an Observed event holding only the detected observations. percentageCorrect
        /// divides the correct ones by all observations in the round: 2 correct out of 5 gives 40.
        /// livesUsed is the round's starting lives minus the lives left. Nothing is posted when
        /// there is no Handler.
        /// </summary>
        private void PostObservationResultsToReportingManager(int retries)
        {
            List<ReportingEvents.Observation> observations = new List<ReportingEvents.Observation>();
            foreach (var observation in currentObservationRound.observations)
            {
                if (observation.detected)
                {
                    observations.Add(new ReportingEvents.Observation() { category = observation.categoryDetected.ToString(), correct = observation.UserCorrectlyObserved(), id = observation.key, description = observation.description, time = observation.clickTime });
                }
            }

            ReportingManager.Handler?.PostEvent(
                ReportingEvents.Verbs.Observed,
                observationData.ID,
                JsonConvert.SerializeObject(new ReportingEvents.ObservedEvent()
                {
                    observations = observations.ToArray(),
                    attempt = retries + 1,
                    percentageCorrect = Mathf.RoundToInt(observations.Aggregate(0f, (current, next) => current += next.correct ? (1f) : 0) / currentObservationRound.observations.Length * 100f),
                    maxObservations = currentObservationRound.observations.Length,
                    livesUsed = currentObservationRound.roundLives - currentRoundLives
                })
            );
        }

        /// <summary>
        /// Finds the first observation whose speech part IDs include this part. If that observation
        /// is already live, nothing changes. If none matches, the next observation is cleared. It
        /// then starts the possibly delayed switch.
        /// </summary>
        private void UpdateNextObservation(ObservationRound round, string partID)
        {
            bool found = false;

            for (int i = 0; i < round.observations.Length; i++)
            {
                Observation observation = round.observations[i];
                if (observation.speechPartIDs.Contains(partID))
                {
                    if (observation == currentlyPlayingObservation)
                        return;

                    found = true;
                    SetNextObservation(observation);
                    break;
                }                
            }

            if (!found)
            {
                SetNextObservation(null);
            }

            ChangeCurrentlyPlayingObservationAsync();
        }

        private async void ChangeCurrentlyPlayingObservationAsync(bool allowWaitTime = true)
        {
            // No delay when an observation starts while nothing is live; otherwise 2 s. The delay
            // keeps an ending observation flaggable for 2 s into the following part.
            int timeToWait = currentlyPlayingObservation == null && nextObservation != null ? 0 : 2;

            // The delay is dropped while fast-forwarding and when the caller passes false, as the
            // round's cleanup does.
            if(allowWaitTime && !forward)
                await System.Threading.Tasks.Task.Delay(timeToWait  * 1000);

            // Checked after the wait because nextObservation may have changed during it. Being
            // async void, several of these calls can be waiting at once.
            if (nextObservation == currentlyPlayingObservation)
                return;

            OnObservationComplete?.Invoke(currentlyPlayingObservation);
            currentlyPlayingObservation = nextObservation;
        }

        private void SetNextObservation(Observation observation)
        {
            nextObservation = observation;
        }

        private void ResetAvatarsToWaitingState()
        {
            // Puts every loaded avatar into its waiting animation after a round or when starting
            // again.
            Avatar[] avatars = avatarManager.GetLoadedAvatars();
            foreach (var avatar in avatars)
            {
                avatar.SetToWaitAnimation();
            }
        }

        /// <summary>
        /// Builds the review table with one row per observation. A row goes in column 0 when the
        /// observation's category is Negative and column 1 otherwise, and it shows the correct icon
        /// only when the observation was detected with its own category.
        /// </summary>
        private void CreateResultsFromObservationRound(ObservationRound round)
        {
            List<TableUI.TableClass> tableClasses = new List<TableUI.TableClass>();
            Sprite icon = incorrectIcon; //starting point
            int numberCorrect = 0;
            int columnNumber = 0;
            int currentObservation = 0;

            foreach (Observation item in round.observations)
            {
                icon = incorrectIcon;
                columnNumber = item.category == Observation.CategoryEnum.Negative ? 0 : 1;

                if (item.detected && item.categoryDetected == item.category)//the user spotted one the first time.
                {
                    numberCorrect++;
                    icon = correctIcon;
                }

                // Copies the loop index so each row's button handler keeps its own index rather
                // than the final one.
                int indexCopy = currentObservation;
                tableClasses.Add(new TableUI.TableClass
                {
                    title = Localisation.GetText(observationData.ID + "/" + round.observations[indexCopy].key),
                    subTitle = "",
                    image = icon,
                    columnNumber = columnNumber,
                    buttonEvent = () =>
                    {
                        reviewUI.ButtonClicked(indexCopy + REPLAY_BUTTONS_STARTING_INDEX);
                        item.detected = true;
                        item.categoryDetected = item.category;
                    }
                });

                currentObservation++;
            }

            //Get display element.
            RectTransform table = reviewUI.transform.FindInChildren("Content").GetComponent<RectTransform>();

            // Categorised rounds with categorised analysis get two titled columns; every other
            // round gets a plain grid.
            if (round.categorised && round.categorisedAnalysis)
            {
                table.GetComponent<TableUI>().InitialiseColumns(Localisation.GetText(observationData.ID + "/results/header"), Localisation.GetText(observationData.ID + "/results/description"), tableClasses);
                table.GetComponent<TableUI>().ChangeColumnTitles(Localisation.GetText(observationData.ID + "/results/leftTitle"), Localisation.GetText(observationData.ID + "/results/rightTitle"));
            }
            else
            {
                table.GetComponent<TableUI>().InitialiseGrid(Localisation.GetText(observationData.ID + "/results/header"), Localisation.GetText(observationData.ID + "/results/description"), tableClasses);
            }
        }

        /// <summary>
        /// Posts results to reporting unless demo mode is on; TimelineCR calls it on every pass of
        /// the review loop.
        /// </summary>
        private void SaveResultsInSession(int retries)
        {
            currentObservationRound.CurrentScore();

            if(!AppSettings.DemoMode)
                PostObservationResultsToReportingManager(retries);
        }

        /// <summary>
        /// reviewedIndex is one-based: a value of 3 marks observation 2. -1 means nothing was
        /// reviewed. When every observation is detected, the positive sound plays once. The first
        /// button reads Skip until then and Continue after, and each checklist item shows a tick or
        /// a cross.
        /// </summary>
        private void UpdateObservationResults(ObservationRound round, int reviewedIndex = -1)
        {
            if (reviewedIndex != -1)
                round.observations[reviewedIndex-1].detected = true;

            int numberObservations = 0;
            for (int i = 0; i < round.observations.Length; i++)
            {
                numberObservations += round.observations[i].detected ? 1 : 0;
            }

            if (numberObservations == round.observations.Length && !spottingListCompleted)
            {
                audioController.PlayUI(UISounds.Positive);
                spottingListCompleted = true;
            }

            reviewUI.transform.FindInChildren("Content").GetComponent<RectTransform>()
                .FindInChildren("Button1").GetComponentInChildren<TextMeshProUGUI>().text =
                numberObservations < round.observations.Length ? Localisation.GetText("SKIP") : Localisation.GetText("CONTINUE");

            ChecklistUI checklist = reviewUI.GetComponentInChildren<ChecklistUI>();
            for (int i = 0; i < round.observations.Length; i++)
            {
                GameObject item = checklist.GetItem(i);
                if (!item)
                {
                    // Stops early when the checklist has fewer items than the round has
                    // observations.
                    Debug.LogWarning("Ran out of items to populate");
                    return;
                }

                item.transform.FindInChildren("Tick").gameObject.SetActive(round.observations[i].detected);
                item.transform.FindInChildren("Cross").gameObject.SetActive(!round.observations[i].detected);
            }
        }

        /// <summary>
        /// Places the "FLAGGED" notification above the talking avatar's head and turns it to face
        /// the camera. LookAt points its forward axis at the camera, and the half turn about the up
        /// axis reverses that.
        /// </summary>
        private void ShowObservationFlag(Observation observation, float duration = 4)
        {
            var cam = playerRig.camera.transform;
            notificationUI.transform.position = talkingAvatar.HeadTransform.position + (Vector3.up * flagHeightAboveHead);
            notificationUI.transform.LookAt(cam.position);
            notificationUI.transform.Rotate(Vector3.up * 180);
            notificationUI.Display(Localisation.GetText("FLAGGED"), duration);            
        }

        /// <summary>
        /// Polls input each frame. A mouse click during a replay interrupts it. During a round,
        /// flags are taken unless UI presses are locked or a BSButton was already clicked this
        /// frame, so one click never counts twice.
        /// </summary>
        protected void Update()
        {
            if (replaying)
            {
                if (BSInput.Current.GetDown(ButtonType.MouseLeft, HandType.Dominant) || BSInput.Current.GetDown(ButtonType.MouseRight, HandType.Dominant))
                {
                    Singleton<AnimationManager>.Instance.Interrupt();
                    interruptedReplay = true;
                }
            }

            if (observing && !UIInput.lockUIPresses && !BSButton.clickedThisFrame)
            {
                if (AppSettings.Features.VR)
                {
                    bool leftTriggerDown = BSInput.Current.GetDown(ButtonType.Trigger, HandType.Left);
                    bool rightTriggerDown = BSInput.Current.GetDown(ButtonType.Trigger, HandType.Right);

                    // VR flags: in categorised rounds the left trigger flags Positive and the
                    // right flags Negative. In other rounds either trigger flags Neutral or
                    // Negative, depending on showNeutralButton. Haptics are only sent while the
                    // user still has lives.
                    if (leftTriggerDown || rightTriggerDown)
                    {
                        if (userAlive)
                            BSInput.Current.Haptic(HapticType.Confirm, leftTriggerDown ? HandType.Left : HandType.Right);

                        if (currentObservationRound.categorised)
                        {
                            if (userAlive)
                                BSInput.Current.Haptic(HapticType.Confirm, leftTriggerDown ? HandType.Left : HandType.Right);

                            if (leftTriggerDown)
                                Press_PositiveButton();
                            if (rightTriggerDown)
                                Press_NegativeButton();
                        }
                        else
                        {
                            if (currentObservationRound.showNeutralButton)
                                Press_NeutralButton();
                            else
                                Press_NegativeButton();
                        }
                    }
                }
                else
                {
                    if (BSInput.Current.GetDown(ButtonType.MouseLeft, HandType.Dominant) || BSInput.Current.GetDown(ButtonType.MouseRight, HandType.Dominant))
                    {
                        // Desktop clicks count only when not hard-paused and not over a UI
                        // element. Categorised rounds take no clicks here and rely on their
                        // on-screen buttons.
                        if (!AppSettings.HardPaused && !EventSystem.current.IsPointerOverGameObject())
                        {
                            if (!currentObservationRound.categorised && !currentObservationRound.showNeutralButton)
                                Press_NegativeButton();
                            if (currentObservationRound.showNeutralButton)
                                Press_NeutralButton();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry points for the on-screen buttons and the time-based alternative popup.
        /// </summary>
        public void Press_PositiveButton(bool fromTimeBasedAlternativePopup = false)
        {
            if (timeBasedAlternativeControlsOnly && !fromTimeBasedAlternativePopup)
                return;
            RaiseFlag(Observation.CategoryEnum.Positive);
        }

        public void Press_NegativeButton(bool fromTimeBasedAlternativePopup = false)
        {
            if (timeBasedAlternativeControlsOnly && !fromTimeBasedAlternativePopup)
                return;
            RaiseFlag(Observation.CategoryEnum.Negative);
        }

        public void Press_NeutralButton(bool fromTimeBasedAlternativePopup = false)
        {
            if (timeBasedAlternativeControlsOnly && !fromTimeBasedAlternativePopup)
                return;
            RaiseFlag(Observation.CategoryEnum.Neutral);
        }

        /// <summary>
        /// Refreshes the lives counter and pulses it. Rounds with roundLives of 0 or less skip all
        /// of this, including the out-of-lives check.
        /// </summary>
        private void UpdateLives(Observation.CategoryEnum category)
        {
            if (currentObservationRound.roundLives <= 0)
                return;
            
            if (livesText != null && livesTextVR != null)
                livesTextVR.text = livesText.text = currentRoundLives.ToString();

            // The VR categorised popup pulses on the side of the button used: Positive pulses left
            // and Negative pulses right. A Neutral call gives no pulse there.
            if (!currentObservationRound.categorised || !AppSettings.Features.VR)
            {
                livesAnimatorVR?.SetTrigger("pulse");
                livesAnimator?.SetTrigger("pulse");
            }
            else
            {
                if (category == Observation.CategoryEnum.Positive)
                {
                    livesAnimatorVR.SetTrigger("pulseLeft");
                }

                if (category == Observation.CategoryEnum.Negative)
                {
                    livesAnimatorVR.SetTrigger("pulseRight");
                }
            }

            // Running out of lives matters only if the round is not yet fully scored. The user is
            // then marked not alive, and if the observation UI is showing, the round pauses behind
            // the out-of-lives dialog.
            if (currentRoundLives == 0 && currentObservationRound.CurrentScore() < currentObservationRound.MaxScore())
            {
                if (!AppSettings.Features.VR)
                {
                    //remove the nonVR buttons:
                    ChangeNonVRButtonsState(false);
                }

                userAlive = false;
                // The out-of-lives dialog pauses the round: start again, or watch on without flags.
                if (observationUI && observationUI.Visible)
                {
                    outOfLivesPauseUIOpen = true;
                    StartCoroutine(HandleOutOfLivesUI());
                }
            }
        }

        /// <summary>
        /// Enables or disables every Button under categorySelectionUI. This is the non-VR category
        /// popup, even when the call comes on the VR path.
        /// </summary>
        private void ChangeNonVRButtonsState(bool state)
        {
            Button[] buttons = ((RectTransform)categorySelectionUI.transform).GetComponentsInChildren<Button>();
            foreach (var button in buttons)
            {
                button.interactable = state;
            }

        }

        /// <summary>
        /// Soft-pauses and hides the observation UI, then asks the user what to do. Option 0 starts
        /// again: the embodied view is restored if the camera was offset, the round is skipped,
        /// Back is called, and avatars and animation are reset. Any other option resumes the paused
        /// part, with captions shown again.
        /// </summary>
        private IEnumerator HandleOutOfLivesUI()
        {
            MenuActions.SetSoftPauseState(true);

            if ((currentRoundLives == 0 && currentObservationRound.roundLives != 0 && observationUI.Visible))
            {
                observationUI.Hide();

                if (currentObservationRound.CurrentScore() < currentObservationRound.MaxScore())
                {
                    if ((AppSettings.CaptionsEnabled && (captionScreen != null)))
                    {
                        captionScreen.HideCaptions();
                    }

                    yield return outOfLivesUI.ShowCR();
                    yield return outOfLivesUI.WaitForUserSelectionCR();

                    yield return new WaitForSeconds(0.3f);
                    yield return outOfLivesUI.HideCR();

                    if (outOfLivesUI.SelectedOption == 0)
                    {
                        if (!AppSettings.Features.VR)
                        {
                            if (cameraController?.cameraOffset != Vector2.zero)
                            {
                                yield return screenFade.FadeOutCR(0.5f);
                                playerRig.SwitchToAvatarsPoV(avatarManager.GetUserAvatar(), PlayerRig.PoVMode.Embodied);
                                if (currentObservationRound.reframeAvatarsAfterReplay)
                                     cameraController?.FrameAvatarsUsingFOV(avatarManager.GetActiveAvatars());
                                yield return screenFade.FadeInCR(0.5f);
                            }
                        }

                        skip = true;
                        this.Back();
                        ResetAvatarsToWaitingState();
                        Singleton<AnimationManager>.Instance.Interrupt();
                        MenuActions.SetSoftPauseState(false);
                    }
                    else
                    {
                        MenuActions.SetSoftPauseState(false);
                        task.Unpause();
                        if (AppSettings.CaptionsEnabled && captionScreen != null)
                            captionScreen.ShowCaptions();
                    }

                    // Cleared only after a dialog choice. If the checks above do not pass, the
                    // flag stays set.
                    outOfLivesPauseUIOpen = false;
                }
            }
        }

        /// <summary>
        /// For each loaded avatar, plays the first start direction whose subject matches the
        /// avatar's name. When that direction has no animation, the avatar is also put into its
        /// Wait animation.
        /// </summary>
        private void ResetCharacters()
        {
            Avatar[] avatars = avatarManager.GetLoadedAvatars();
            for (int i = 0; i < avatars.Length; i++)
            {
                Avatar avatar = avatars[i];
                foreach (AvatarDirection direction in script.startAvatarDirection)
                {
                    if (direction.subject == avatarManager.GetLoadedAvatars()[i].name)
                    {
                        AvatarDirection.Play(avatar, direction);

                        if (direction.animation != "")
                            break;
                        else
                            avatar.Animate(AvatarAnimation.Wait);

                        break;
                    }
                }
            }
        }

        public void OnSoftPauseStateChange(bool state)
        {

        }

        public void OnHardPauseStateChange(bool state)
        {

        }
        
        /// <summary>
        /// Maps the three observation commands straight to RaiseFlag, which bypasses the
        /// timeBasedAlternativeControlsOnly check in the Press_ methods. Any other command is
        /// ignored.
        /// </summary>
        public void Invoke(Command command)
        {
            switch (command)
            {
                case Command.ObservationNegative:
                    RaiseFlag(Observation.CategoryEnum.Negative);
                    break;
                case Command.ObservationNeutral:
                    RaiseFlag(Observation.CategoryEnum.Neutral);
                    break;
                case Command.ObservationPositive:
                    RaiseFlag(Observation.CategoryEnum.Positive);
                    break;
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            // A sequence destroyed during a round still leaves the static shortcut event.
            ShortcutController.OnShortcutRequest -= HandleShortcutRequest;
        }

        /// <summary>
        /// Each event sets both flags, so any event other than FastForward or Rewind clears them
        /// both. Besides the part loop, forward also cancels the switch delay in
        /// ChangeCurrentlyPlayingObservationAsync.
        /// </summary>
        void HandleShortcutRequest(ShortcutController.ControlEvent controlEvent)
        {
            forward = controlEvent == ShortcutController.ControlEvent.FastForward;
            rewind = controlEvent == ShortcutController.ControlEvent.Rewind;
        }
    }
}
