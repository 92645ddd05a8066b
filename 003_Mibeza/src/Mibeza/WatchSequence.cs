/*
 * Plays one section of a localised script on the avatars, optionally framing the camera first, and
 * reports how it was watched. Awake caches the rig, camera and managers. Start swaps in the
 * localised script and, when word timings are set, builds the multi-take UI. TimelineCR either
 * plays the section once or, in multi-take mode, lets ChangeSectionFromMultiTake switch to another
 * take mid-speech: it waits for the current word to end and then jumps to the matching point in
 * the chosen take. Tracking starts in TimelineCR and stops in PostTimelineCR, which posts a
 * Watched report. OnDestroy also undoes subscriptions and control settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Audio;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.VR;
using Mibeza.UI;
using Mibeza.Animation;

namespace Mibeza
{
    public class WatchSequence : Sequence, IPausable
    {
        [ReadOnly]
        public Script script;
        [ReadOnly]
        public string section;
        [ReadOnly]
        public bool showProgressControls; // Displays progress buttons and slider or not
        [ReadOnly]
        [Tooltip("If true, then resets the camera to this scripts start camera direction (default)")]
        public bool resetCameraOnEntry = true;
        [ReadOnly]
        public bool resetCameraOnExit = true;
        [ReadOnly]
        public bool stopAnimationOnExit = true;
        [ReadOnly]
        [Tooltip("If true, then the sequence will exit before the last line of dialogue has been spoken")]
        public bool leaveEarly;
        [ReadOnly]
        [Tooltip("Use this for major watch sequences to report back to the server")]
        public bool trackUser;
        [SerializeField]
        private GameObject skipButton;
        [ReadOnly]
        public bool showSkipButton;
        // Multi-Take
        [ReadOnly] public ScriptSectionWordTimings scriptSectionWordTimings;
        [Header("Multi-take References")]
        [SerializeField]
        private DialogUI multiTakePartsControlUI;
        // Multi-Take Optimisation
        [ReadOnly] public string localisationTabID;
        /// <summary>
        /// The section now playing; it changes when a multi-take switch lands.
        /// </summary>
        ScriptSection currentSection;
        /// <summary>
        /// Holds whichever playback coroutine started last, either the switch coroutine or the
        /// section playback it launches; FinishPlayingMultiTakePartPlayback stops it.
        /// </summary>
        Coroutine multiTakePartPlaybackCR;
        List<Transform> sectionsUI;
        Button skipMultiPartsButton;
        /// <summary>
        /// Set by the section-finish event; TimelineCR waits on it before hiding the multi-take UI.
        /// </summary>
        bool finishedPlayingMultiTakePartPlayback;
        /// <summary>
        /// Blocks a second switch while one is still waiting for its word to end.
        /// </summary>
        bool currentlyChangingMultitakePlayback;

        /// <summary>
        /// Animator trigger hashes for the highlighted and normal states of the section buttons.
        /// </summary>
        private static readonly int SelectedButtonAnimatorParameterID = Animator.StringToHash("Selected");
        private static readonly int NormalButtonAnimatorParameterID = Animator.StringToHash("Normal");
        /// <summary>
        /// Progression-control state from before this sequence overrode it, restored at the end of
        /// the timeline and in OnDestroy.
        /// </summary>
        private bool previousEnableProgressionControls;

        const float MinReportingDuration = 15.0f; // minimum time a sequence must have played for in order to count towards the key moments

        private bool skipUsed;
        /// <summary>
        /// Time.time at StartTracking, used to compute the reported duration.
        /// </summary>
        private float startTime;
        /// <summary>
        /// True only when this sequence started gaze tracking itself, so it stops only tracking it
        /// started.
        /// </summary>
        private bool gazeTracking;
        private PlayerRig playerRig;
        private AvatarManager avatarManager;
        private CameraController cameraController;
        private AudioController audioController;
        private AnimationManager animationManager;

        /// <summary>
        /// Caches the active rig, its camera controller and the singleton managers used by the
        /// timeline and cleanup.
        /// </summary>
        protected void Awake()
        {
            playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            avatarManager = Singleton<AvatarManager>.Instance;
            audioController = AudioController.Instance;
            cameraController = playerRig.CameraController;
            animationManager = Singleton<AnimationManager>.Instance;
        }

        private string WatchID()
        {
            return "Watch_" + script.name + "_" + section;
        }

        public override void Start()
        {
            // The localised script replaces the assigned one before the base start logic runs.
            script = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, script);

            base.Start();

            if (scriptSectionWordTimings)
            {
                AllowUserSkip();
                SetupMultiTakePlaybackUI();
                ProgressionControls.showControls = previousEnableProgressionControls;
            }

            skipButton?.SetActive(showSkipButton);
        }

        private void DealWithShortcutRequest(ShortcutController.ControlEvent control)
        {
            if (control == ShortcutController.ControlEvent.SkipNode) skipUsed = true;
        }

        /// <summary>
        /// Records the start time, clears the skip flag and subscribes to shortcut requests;
        /// StopTracking undoes the subscription.
        /// </summary>
        private void StartTracking()
        {
            startTime = Time.time;

            skipUsed = false;
            ShortcutController.OnShortcutRequest += DealWithShortcutRequest;

            gazeTracking = !Singleton<GazeTracking>.Instance.Timing; // don't allow nested gaze tracking
            if (gazeTracking) Singleton<GazeTracking>.Instance.StartTracking();
        }

        private void StopTracking()
        {
            ShortcutController.OnShortcutRequest -= DealWithShortcutRequest;

            // key moment chunk
            float duration = Time.time - startTime;

            if (gazeTracking)
            {
                Singleton<GazeTracking>.Instance.StopTracking();
                gazeTracking = false;
            }

            // Reports when the sequence ran longer than 15 seconds, or whenever trackUser is set;
            // a 10-second watch, for example, is reported only when trackUser is set.
            if (duration > WatchSequence.MinReportingDuration || trackUser)
            {
                // The payload is JSON holding the duration, the skip flag and the ordered gaze
                // timings, read after gaze tracking has stopped.
                ReportingManager.Handler?.PostEvent(
                    ReportingEvents.Verbs.Watched,
                    section,
                     JsonConvert.SerializeObject(
                        new ReportingEvents.WatchedEvent
                        {
                            duration = duration,
                            skipUsed = this.skipUsed,
                            eyeContact = new ReportingEvents.EyeContactMeasure
                            {
                                timings = Singleton<GazeTracking>.Instance.GetOrderedTargetTimings(),
                            },
                        }
                    ),
                    null,
                    null
                );
            }
        }

        protected override IEnumerator TimelineCR()
        {
            // The broadcast comes before the soft-pause wait, so listeners learn of the start even
            // while paused.
            EventsManager.Broadcast(new ActivityEvent { activity = Activity.WatchSequenceStarted });

            yield return new WaitUntil(() => !AppSettings.SoftPaused);

            avatarManager.SetupAvatarsFromScript(script);

            // Outside VR, user camera control is switched off and, if resetCameraOnEntry is set,
            // the camera plays the script's first instruction or, when there is none, frames the
            // active avatars.
            if (!AppSettings.Features.VR)
            {
                cameraController.SetUserControlMode(CameraControlMode.None);
                if (resetCameraOnEntry)
                {
                    CameraInstruction camInstruction = script.GetFirstCameraInstruction();
                    if (camInstruction != null) Singleton<CameraDirector>.Instance.PlayCameraInstruction(camInstruction);
                    else cameraController.FrameAvatarsUsingFOV(avatarManager.GetActiveAvatars(), true, 0.5f);
                }
            }

            StartTracking();

            AppSettings.SoftPauseAllowed = true;
            currentSection = script.GetSectionUsingID(section);

            // Saves the manager's setting before applying this sequence's showProgressControls.
            previousEnableProgressionControls = animationManager.EnableProgressionControls;
            animationManager.EnableProgressionControls = showProgressControls;
            ProgressionControls.showControls = showProgressControls;

            if (scriptSectionWordTimings)
            {
                // Shows the take controls, subscribes for the section end, starts a switch
                // targeting the current section's own index, then polls until the finish flag is
                // set.
                yield return multiTakePartsControlUI.ShowCR();

                animationManager.OnSectionFinishPlaying += FinishPlayingMultiTakePartPlayback;
                multiTakePartPlaybackCR = StartCoroutine(PlaySectionWithMultiTakesWaitForWordFinishCR(script.GetSectionIndexByID(currentSection.ID)));
                yield return new WaitWhile(() => !finishedPlayingMultiTakePartPlayback);

                yield return multiTakePartsControlUI.HideCR();
            }
            else
            {
                // LeaveEarly applies only to this single-take playback and is cleared afterwards.
                animationManager.LeaveEarly = leaveEarly;
                yield return new WaitUntil(() => !AppSettings.HardPaused);
                yield return animationManager.PlaySection(currentSection);
                animationManager.LeaveEarly = false;
            }

            animationManager.EnableProgressionControls = previousEnableProgressionControls;
            ProgressionControls.showControls = previousEnableProgressionControls;
        }

        /// <summary>
        /// Runs on the section-finish event: it sets the flag TimelineCR waits on, interrupts
        /// animation, stops the last started playback coroutine and unsubscribes so it runs once.
        /// </summary>
        void FinishPlayingMultiTakePartPlayback()
        {
            finishedPlayingMultiTakePartPlayback = true;

            animationManager.Interrupt();
            StopCoroutine(multiTakePartPlaybackCR);
            animationManager.OnSectionFinishPlaying -= FinishPlayingMultiTakePartPlayback;
        }

        /// <summary>
        /// Ignores the request while another switch is pending or when the requested section is
        /// already playing; otherwise starts a switch, which releases the guard when it finishes.
        /// </summary>
        public void ChangeSectionFromMultiTake(int sectionIndexToPlay)
        {
            if (currentlyChangingMultitakePlayback || sectionIndexToPlay == script.GetSectionIndexByID(currentSection.ID)) return;

            currentlyChangingMultitakePlayback = true;
            multiTakePartPlaybackCR = StartCoroutine(PlaySectionWithMultiTakesWaitForWordFinishCR(sectionIndexToPlay));
        }

        IEnumerator PlaySectionWithMultiTakesWaitForWordFinishCR(int sectionIndexToPlay = 0)
        {
            // Maps the playback position in the current take to the matching speech part and time
            // in the target take.
            string currentSectionID = currentSection.ID;
            int currentSectionIndex = script.GetSectionIndexByID(currentSectionID);
            // With no part playing, the first part of the current section serves as the source.
            string currentSpeechPartID = animationManager.currentPart == null ? currentSection.parts[0].id : animationManager.currentSpeechID;
            ScriptSection sectionToPlay = script.GetSectionByIndex(sectionIndexToPlay);
            // The target section is indexed with the current part's index, so it needs at least
            // that many parts; for example, part 2 of one take maps to part 2 of the other.
            int speechPartIndexToPlay = animationManager.currentPart == null ? 0 : currentSection.GetIndexByID(animationManager.currentPart.id);

            // CurrentPlayTime accounts for delays, including interruptions using main volume, it's not always the same as animationManager.source.time
            float currentPartPlayTime = animationManager.CurrentPlayTime;

            (float, float) timings = scriptSectionWordTimings.GetMappedSpeechPartTimingTuple(
                                currentSectionID,
                                sectionToPlay.ID,
                                currentSpeechPartID,
                                sectionToPlay.parts[speechPartIndexToPlay].id,
                                currentPartPlayTime
                            );

            // If there's a suitable word timing found, then stop current play and play from the start of the new speech part.
            if (timings.Item2 != -1)
            {
                // Wait until the rest of this word finishes playing
                yield return new WaitForSeconds(timings.Item1 - currentPartPlayTime);

                // The wait above runs until the current word ends: Item1 is that end time, so at
                // 3.2 s with a word ending at 3.5 s the wait is 0.3 s. Item2 is the start time in
                // the new part, and -1 means no match, in which case playback carries on
                // unchanged.
                animationManager.Interrupt();
                currentSection = sectionToPlay;

                // The handle now points at the new playback, so a later finish or switch stops
                // this one.
                multiTakePartPlaybackCR = StartCoroutine(animationManager.PlaySection(
                                                                    sectionToPlay,
                                                                    null,
                                                                    speechPartIndexToPlay,
                                                                    timings.Item2
                    ));
            }

            // Highlighting and releasing the guard happen whether or not a switch took place.
            HighlightCurrentSectionUIPlayed(script.GetSectionIndexByID(currentSection.ID));
            currentlyChangingMultitakePlayback = false;
        }

        void SetupMultiTakePlaybackUI()
        {
            // Text comes from the key <tab>/<section>/instruction; if it is empty or the
            // Instruction child is missing, that child is hidden.
            string instructionText = Localisation.GetText(localisationTabID + "/" + section + "/instruction");
            Transform instructionTransform = Scenegraph.FindInChildren(transform, "Instruction");

            if (!string.IsNullOrEmpty(instructionText) && instructionTransform)
            {
                instructionTransform.GetComponent<TextMeshProUGUI>().text = instructionText;
            }
            else
            {
                instructionTransform?.gameObject.SetActive(false);
            }

            // Exactly three buttons, PlaySection_0 to PlaySection_2, are labelled from the first
            // three script sections' text keys, so the script needs at least three sections.
            sectionsUI = new List<Transform>();
            sectionsUI.Add(Scenegraph.FindInChildren(transform, "PlaySection_0"));
            sectionsUI.Add(Scenegraph.FindInChildren(transform, "PlaySection_1"));
            sectionsUI.Add(Scenegraph.FindInChildren(transform, "PlaySection_2"));

            for (int i = 0; i < sectionsUI.Count; i++)
            {
                sectionsUI[i].GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText(localisationTabID + "/" + script.sections[i].ID + "/text");
            }

            skipMultiPartsButton = Scenegraph.FindInChildren(transform, "SkipMultiPartsButton").GetComponent<Button>();
            // The multi-parts skip button calls RequestSkip.
            skipMultiPartsButton?.onClick.AddListener(() => RequestSkip());
        }

        /// <summary>
        /// Fires the Selected trigger on the button at indexToHighlight and the Normal trigger on
        /// the others.
        /// </summary>
        void HighlightCurrentSectionUIPlayed(int indexToHighlight)
        {
            for (int i = 0; i < sectionsUI.Count; i++)
            {
                sectionsUI[i].GetComponent<Animator>().SetTrigger((i == indexToHighlight) ? SelectedButtonAnimatorParameterID : NormalButtonAnimatorParameterID);
            }
        }

        public override bool AllowUserSkip()
        {
            return true;
        }

        /// <summary>
        /// Cleans up whatever may still be active. Removing a handler that was never added is
        /// harmless in C#, so the unsubscribes are safe to repeat. Gaze tracking stops only if this
        /// sequence started it, and the progression controls are restored.
        /// </summary>
        public void OnDestroy()
        {
            if (stopAnimationOnExit)
            {
                Singleton<AnimationManager>.Instance?.Stop();
            }

            if (scriptSectionWordTimings)
            {
                animationManager.OnSectionFinishPlaying -= FinishPlayingMultiTakePartPlayback;
            }

            ShortcutController.OnShortcutRequest -= DealWithShortcutRequest;
            if (gazeTracking)
            {
                Singleton<GazeTracking>.Instance?.StopTracking();
                gazeTracking = false;
            }

            animationManager.EnableProgressionControls = previousEnableProgressionControls;
            ProgressionControls.showControls = previousEnableProgressionControls;
        }

        /// <summary>
        /// This method contains no yield, so its body runs as soon as it is called rather than when
        /// the returned base coroutine is iterated. It resets the camera, calls
        /// SetBodyForFirstPersonPoV on the embodied avatar, then stops tracking and posts the
        /// report.
        /// </summary>
        protected override IEnumerator PostTimelineCR()
        {
            if (resetCameraOnExit)
            {
                playerRig.CameraController?.ResetToDefault();
                if (Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar() != null)
                {
                    Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar().SetBodyForFirstPersonPoV(true, false);
                }
            }

            StopTracking();
            return base.PostTimelineCR();
        }

        /// <summary>
        /// Pause changes need no handling here; these empty members satisfy IPausable.
        /// </summary>
        public void OnSoftPauseStateChange(bool state)
        {
        }
        public void OnHardPauseStateChange(bool state)
        {
        }
    }
}
