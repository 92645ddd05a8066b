/*
 * Runs one multiple-choice conversation as a timeline sequence, with VR and non-VR variants, and
 * sends the result to reporting. TimelineCR instantiates addons, picks the options dialog, sets up
 * avatars, then runs ConversationCR, then ReviewUICR, then picks an exit port. ConversationCR
 * walks the conversation's parts: it plays script sections, fills the options dialog
 * (PopulateOptionsDialog), waits for a button or voice choice, scores it and follows the answer's
 * nextQuestion. Per-part user choices stored on the conversation feed BuildResponsesForReview,
 * whose list drives the review checklist and ReplayResponse. A skip request is honoured only while
 * inConversation is true, which PopulateOptionsDialog clears while options are shown.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mibeza.Utility;
using Mibeza.UI;
using Mibeza.Avatars;
using Mibeza.Animation;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mibeza.VR;
using Mibeza.Audio;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using Newtonsoft.Json;
using System.Linq;
using Avatar = Mibeza.Avatars.Avatar;
using UserAvatar = Mibeza.Avatars.Avatar;


namespace Mibeza
{
    /// <summary>
    /// Holds the conversation state that its coroutines share, and receives commands through
    /// ICommand so that SkipNode can reach RequestSkip.
    /// </summary>
    public class ConversationSequence : Sequence, ICommand
    {
        /// <summary>
        /// Prefabs instantiated under addonsHolder when the timeline starts; each needs a
        /// ConversationAddon component, which gets a reference back to this sequence.
        /// </summary>
        [ReadOnly] public List<GameObject> addons = new List<GameObject>();

        [ReadOnly] public Conversation conversation;
        /// <summary>
        /// Set by PopulateOptionsDialog; ToggleConversationDebugFlags reads the answers from it, so
        /// it must be called after a part has been populated.
        /// </summary>
        private ConversationPart currentConversationPart;

        [ReadOnly][SerializeField][Header("Addons")] private Transform addonsHolder; 

        // UI

        //==========================================
        // Conversation

        [Header("Conversation UI")]
        public DialogUI optionsDialog_VR;
        /// <summary>
        /// TimelineCR copies one of the two options dialogs into optionsDialog, depending on the VR
        /// feature flag.
        /// </summary>
        public DialogUI optionsDialog_NoVR;
        /// <summary>
        /// Used by ShowTextPopup for the Text response type.
        /// </summary>
        public DialogUI feedbackUI;
        public DialogUI responseUI;
        /// <summary>
        /// Used by ShowTextMessagePopup for the TextMessage response type.
        /// </summary>
        public DialogUI phonePopupDialog;

        //==========================================
        // Replay

        [Header("Replay UI")]
        public DialogUI congratsUI;
        /// <summary>
        /// The review checklist; option 0 closes it, and option n replays review item n-1.
        /// </summary>
        public DialogUI reviewUI;
        public PopupUI replayUI;
        /// <summary>
        /// Receives the "Rewind" and "ShowResponse" triggers during a replay.
        /// </summary>
        [SerializeField] private Animator replayAnimator;

        /// <summary>
        /// When showCorrect below is set, the review lists every non-best answer, not only those
        /// the user picked.
        /// </summary>
        [Header("Options")]


        [SerializeField] private bool showCorrect;

        // Options Dialog
        private DialogUI optionsDialog;

        /// <summary>
        /// Rebuilt for each part as scenario ID, conversation ID and part ID joined by '_', for
        /// example "s1_c1_p2".
        /// </summary>
        private string conversationDialogID;

        /// <summary>
        /// HandleUserSkip accepts a skip only while this is true; it is false while the options
        /// dialog is being filled and shown.
        /// </summary>
        private bool inConversation;
        /// <summary>
        /// Counts parts whose first answer was correct; ReviewUICR compares it with the number of
        /// parts.
        /// </summary>
        private float score;

        /// <summary>
        /// Built by BuildResponsesForReview; review item indices index into this list.
        /// </summary>
        private List<ResponseHistoryItem> reviewResponses;

        /// <summary>
        /// Set when an answer's nextQuestion is "RESTART"; TimelineCR then takes the "restart"
        /// exit.
        /// </summary>
        private bool shouldRestart;

        //==========================================
        // DEBUG

        [Header("Debug Flags")]
        [SerializeField] private List<GameObject> nonVRConversationDebugFlags = new List<GameObject>();
        /// <summary>
        /// One flag object per answer slot, matched by answer index when the debug flags are shown.
        /// </summary>
        [SerializeField] private List<GameObject> vrConversationDebugFlags = new List<GameObject>();


        //==========================================

        // Script
        private bool skip;
        /// <summary>
        /// The localised version of the conversation's script, chosen in Start; all section lookups
        /// go through FindSectionByID on it.
        /// </summary>
        private Script script;
        private PlayerRig activeRig;
        private AvatarManager avatarManager;
        private AzureSpeechRecognitionManager speechRecognitionManager;
        /// <summary>
        /// Parallel lists: entry k of phrases is the full option text of button k. Both hold only
        /// the options still selectable, so a voice match index maps straight to a button.
        /// </summary>
        private List<string> phrases = new List<string>();
        private List<Button> buttons = new List<Button>();
        private AnimationManager animationManager;
        /// <summary>
        /// Holds this instance as ICommand so that the interface's RegisterCommandReceiver can be
        /// called on it.
        /// </summary>
        private ICommand commandReceiver;



        //==========================================
        public delegate void OnAnswerGiven(string answerCategory, string userDialogId, bool answeredCorrectly);
        /// <summary>
        /// Raised once per answer with the answer's category, the part ID and whether the answer
        /// was the best one. This is evaluated before categorised conversations force the answer to
        /// count as correct.
        /// </summary>
        public event OnAnswerGiven onAnswerGiven;
        public delegate void OnGetCustomExitPort();
        /// <summary>
        /// Raised at the end of the timeline when the conversation is neither restarting nor
        /// categorised, so the listener chooses the exit.
        /// </summary>
        public event OnGetCustomExitPort onCustomExitPort;
        public delegate void OnConversationStateChanged();
        public event OnConversationStateChanged onConversationStarted;
        public event OnConversationStateChanged onConversationEnded;
        public delegate void OnNewDialog();
        /// <summary>
        /// Raised before each part's first display of options.
        /// </summary>
        public event OnNewDialog onNewDialog;

        //==========================================

        
        protected override bool HandleUserSkip()
        {
            // Outside option selection, a skip sets the flag checked by ConversationCR and
            // interrupts the playing animation. Returning false tells the base class that the skip
            // was not handled here.
            if(inConversation)
            {
                skip = true;
                Singleton<AnimationManager>.Instance.Interrupt();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caches the singletons used later and chooses the localised script for the current
        /// language, so it must run before TimelineCR.
        /// </summary>
        public override void Start()
        {
            base.Start();
            activeRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            avatarManager = Singleton<AvatarManager>.Instance;
            animationManager = Singleton<AnimationManager>.Instance;
            speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            script = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, conversation.script);
            commandReceiver = this;
            commandReceiver.RegisterCommandReceiver();
        }

        //==========================================

        IEnumerator ReviewUICR()
        {
            // Shows nothing unless the conversation enables the final review.
            if(conversation.displayFinalReviewUI)
            {
                // Only first answers score, so with 4 parts a score of 4 means every part was
                // answered correctly the first time, and the congratulations dialog replaces the
                // review.
                if(score == conversation.userDialog.Count)
                {
                    congratsUI.SetLocalisedText("Title", conversation.ID + "/results/header");
                    congratsUI.SetLocalisedText("Description", conversation.ID + "/results/textAllCorrect");
                    yield return congratsUI.RunCR();
                }
                else
                {
                    // Nothing to review, for example with showCorrect off and no wrong picks,
                    // skips the review dialog entirely.
                    BuildResponsesForReview();

                    if(reviewResponses.Count > 0)
                    {
                        // Re-populates and reshows the review after each replay, so an item that
                        // has just been replayed is shown with its updated tick.
                        while(true)
                        {
                            PopulateReviewDialog();

                            yield return reviewUI.ShowCR();
                            // Started without waiting, so the checklist animates while the user
                            // can already press.
                            StartCoroutine(reviewUI.GetComponentInChildren<ChecklistUI>().ShowCR());
                            
                            // UI presses are unlocked only while the review waits for a selection.
                            UIInput.lockUIPresses = false;
                            yield return reviewUI.WaitForUserSelectionCR();
                            UIInput.lockUIPresses = true;

                            yield return new WaitForSeconds(0.3f);

                            yield return reviewUI.HideCR();

                            // Option 0 is the continue button; the other options are the checklist
                            // items, offset by one.
                            if(reviewUI.SelectedOption == 0)
                                break;

                            yield return ReplayResponse(reviewUI.SelectedOption - 1);
                        }
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Permits fast-forward for every speech part.
        /// </summary>
        public bool FastForwardAllowed(string speechPartID)
        {
            return true;
        }

        /// <summary>
        /// Replays one reviewed wrong answer: it plays the part before it for context, shows the
        /// chosen response text, then plays the answer's script section and shows its feedback.
        /// </summary>
        IEnumerator ReplayResponse(int reviewItemIndex)
        {
            ResponseHistoryItem rhi = reviewResponses[reviewItemIndex];
            // After a replay, the item shows as a tick the next time the review is populated.
            rhi.userSelected = false;

            // The first active avatar is the default target for camera and dialog placement until
            // a played section says otherwise.
            Avatar talkingtoAvatar = avatarManager.GetActiveAvatars()[0];

            if(!AppSettings.Features.VR)
                activeRig.CameraController.LookAt(talkingtoAvatar.HeadTransform.position + Vector3.down * 0.3f + talkingtoAvatar.transform.right * -0.5f, 45, 0, true);

            ConversationPart replayPart = conversation.GetPartByID(rhi.dialogID);

            // The previous part is taken from list order in userDialog, not from the path the user
            // took; for the first part there is none.
            ConversationPart previousReplayPart = conversation.userDialog.IndexOf(replayPart) == 0 ? null : conversation.userDialog[conversation.userDialog.IndexOf(replayPart) - 1];

            // responseIndex is 1-based, so index 2 of part "p1" in conversation "c1" gives
            // "c1/p1/option2".
            string responseLocalisedStringID = conversation.ID + "/" + replayPart.ID + "/option" + rhi.responseIndex.ToString();

            UserAvatar userAvatar = avatarManager.GetUserAvatar();

            yield return replayUI.ShowCR();
            
            // The rewind animation and its sound finish before any context plays.
            replayAnimator.SetTrigger("Rewind");
            yield return AudioController.Instance.PlayUI(UISounds.Rewind).Wait();

            if(previousReplayPart != null)
            {
                // Context is the previous part's best-answer section, so the replay starts from
                // the point where the question was asked.
                ScriptSection scriptSection = FindSectionByID(previousReplayPart.answers[previousReplayPart.GetBestAnswerIndex()].scriptSectionID);

                if(scriptSection != null)
                {
                    // The speaker of the section's last part becomes the avatar that later dialogs
                    // are placed beside.
                    talkingtoAvatar = avatarManager.GetAvatar(scriptSection.parts[scriptSection.parts.Length - 1].character);

                    yield return animationManager.PlaySection(scriptSection);
                }
            }

            if(AppSettings.Features.VR && talkingtoAvatar != null)
            {
                PositionHelper.BetweenAndBelow(optionsDialog.transform.parent, activeRig.eyeTarget, talkingtoAvatar.transform);
            }

            // As on the option buttons, only the text before the first '|' is shown.
            string responseLocalisedText = Localisation.GetText(responseLocalisedStringID).Split('|')[0];

            TextUtils.SetText(replayUI.gameObject, "Response", responseLocalisedText);

            replayAnimator.SetTrigger("ShowResponse");

            // The response stays visible for 1.5 s plus the estimated reading time of its text.
            yield return new WaitForSeconds(1.5f);
            
            yield return new WaitForSeconds(TextUtils.EsimatedTimeToRead(responseLocalisedText));

            yield return replayUI.HideCR();

            // responseIndex is 1-based, while answers is 0-based.
            ScriptSection responseScriptSection = FindSectionByID(replayPart.answers[rhi.responseIndex - 1].scriptSectionID);

            if(responseScriptSection != null)
            {
                talkingtoAvatar = avatarManager.GetAvatar(responseScriptSection.parts[responseScriptSection.parts.Length - 1].character);

                yield return animationManager.PlaySection(responseScriptSection);
            }

            // Feedback keys also use the 1-based index, for example "c1/p1/feedbackTitle2".
            responseUI.SetLocalisedText("Title", conversation.ID + "/" + rhi.dialogID + "/feedbackTitle" + rhi.responseIndex.ToString());
            responseUI.SetLocalisedText("Description", conversation.ID + "/" + rhi.dialogID + "/feedback" + rhi.responseIndex.ToString());
            responseUI.SetLocalisedText("Button1", "CONTINUE");

            if(AppSettings.Features.VR)
            {
                PositionHelper.BetweenAndBelow(responseUI.transform, activeRig.eyeTarget, talkingtoAvatar.transform);
            }

            yield return responseUI.RunCR();
        }

        /// <summary>
        /// Collects, for each part, the answers that are not the best one, merging those with the
        /// same localised feedback title. For a part with 3 answers, best index 0, where the user
        /// picked index 2: index 2 is added with userSelected true, and index 1 is added only when
        /// showCorrect is set.
        /// </summary>
        void BuildResponsesForReview()
        {
            reviewResponses = new List<ResponseHistoryItem>();

            for(int i = 0;i < conversation.userDialog.Count;i++)
            {
                // Called without an argument here, unlike the scoring calls, which pass the chosen
                // index.
                int correctIndex = conversation.userDialog[i].GetBestAnswerIndex();

                for(int j = 0;j < conversation.userDialog[i].answers.Length;j++)
                {
                    if(j != correctIndex)
                    {
                        bool shouldAdd = true;
                        // Items are merged by their displayed feedback title text, so two parts
                        // sharing a title give one checklist line.
                        string localisedString = Localisation.GetText(conversation.ID + "/" + conversation.userDialog[i].ID + "/feedbackTitle" + (j+1).ToString());
                        foreach(ResponseHistoryItem rhi in reviewResponses)
                        {
                            if(rhi.localisedString == localisedString)
                            {
                                shouldAdd = false;
                                // A merged item becomes marked as picked if the user picked either
                                // of its sources.
                                rhi.userSelected |= (conversation.userDialog[i].userChoices != null && conversation.userDialog[i].userChoices.Contains(j));
                                break;
                            }
                        }

                        if(shouldAdd && (showCorrect || (conversation.userDialog[i].userChoices != null && conversation.userDialog[i].userChoices.Contains(j))))
                        {
                            // responseIndex is stored 1-based to match the locale keys.
                            reviewResponses.Add(new ResponseHistoryItem(){ dialogID = conversation.userDialog[i].ID, responseIndex = j+1, userSelected = (conversation.userDialog[i].userChoices != null && conversation.userDialog[i].userChoices.Contains(j)), localisedString = localisedString });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the checklist items in order from reviewResponses; items beyond the list are
        /// hidden.
        /// </summary>
        void PopulateReviewDialog()
        {
            reviewUI.SetLocalisedText("Title", conversation.ID + "/results/header");
            reviewUI.SetLocalisedText("Description", conversation.ID + "/results/text");
            reviewUI.SetLocalisedText("Button1", "CONTINUE");


            ChecklistUI checklistUI = reviewUI.GetComponentInChildren<ChecklistUI>();

            for(int i = 0;i < checklistUI.NumItems;i++)
            {
                GameObject item = checklistUI.GetItem(i);

                if(i < reviewResponses.Count)
                {
                    item.SetLocalisedText("Text", conversation.ID + "/" + reviewResponses[i].dialogID + "/feedbackTitle" + reviewResponses[i].responseIndex.ToString());
                    // A tick means the user avoided this answer, and a cross means they picked it.
                    item.Find("Tick").SetActive(!reviewResponses[i].userSelected);
                    item.Find("Cross").SetActive(reviewResponses[i].userSelected);

                    // Items start transparent; the checklist's ShowCR, started after the dialog
                    // appears, runs from there.
                    item.GetComponent<CanvasGroup>().alpha = 0;
                }
                else
                {
                    item.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Main question loop. Each pass plays the part's beforePlay section, then repeats option
        /// selection until the answer ends the part, then plays afterPlay and moves to the next
        /// index chosen by the answer's nextQuestion.
        /// </summary>
        IEnumerator ConversationCR()
        {
            inConversation = true;
            
            shouldRestart = false;

            avatarManager.GetUserAvatar();


            // Speech recognition is initialised only when voice is allowed and the "speechControl"
            // config flag is off.
            if(AppSettings.VoiceRecognitionAllowed && !ConfigManager.GetBool("speechControl", false))
            {
                speechRecognitionManager.Init();
            }
            if(AppSettings.Features.VoiceAvailable)
                speechRecognitionManager.KeepFullRecording = false;
            // Category tallies start from zero each run, because they decide the exit port.
            if(conversation.categorisedAnswers)
            {
                conversation.ResetTally();
            }
            Avatar talkingtoAvatar = avatarManager.GetActiveAvatars()[0];


            if(!AppSettings.Features.VR)
            {
                if(conversation.cameraInstruction.IsAssigned())
                {
                    Singleton<CameraDirector>.Instance?.PlayCameraInstruction(conversation.cameraInstruction);
                }
                else if(conversation.enableCameraPanForQuestions)
                {
                    // Aims the camera 0.3 m below the avatar's head and 0.5 m to its left.
                    activeRig.CameraController.LookAt(talkingtoAvatar.HeadTransform.position + Vector3.down * 0.3f + talkingtoAvatar.transform.right * -0.5f, 45, 0, true);
                }
            }
            if(conversation.avatarsLookAtUser)
            {
                talkingtoAvatar.LookAt(activeRig.eyeTarget);
            }


            // A two-second pause before the first question.
            yield return new WaitForSeconds(2);
            bool cameraChanged = false;
            // The score and response log are reset here, so a fresh run of this coroutine does not
            // count earlier answers.
            score = 0;
            List<ReportingEvents.ConversedResponse> responses = new List<ReportingEvents.ConversedResponse>();

            int currentDialogPartIndex = 0;
            // Counts consecutive wrong answers, to limit how often response sections repeat.
            int triesWithoutCorrectAnswer = 0;

            onConversationStarted?.Invoke();
            while(currentDialogPartIndex < conversation.userDialog.Count)
            {
                ConversationPart part = conversation.userDialog[currentDialogPartIndex];

                bool answeredCorrectly = false;
                // Only the first answer to a part can add to the score; this is cleared after that
                // answer.
                bool calculateScore = true;
                // Clears earlier choices, so a part reached again starts with all options
                // selectable.
                part.userChoices = new List<int>();
                conversationDialogID = Singleton<ScenarioManager>.Instance.CurrentScenario.ID + "_" + conversation.ID + "_" + part.ID;

                ScriptSection beforePlay = FindSectionByID(part.beforePlay);

                if(beforePlay != null)
                {
                    // Tracks the last speaker so the options dialog can be placed beside them.
                    yield return animationManager.PlaySection(beforePlay, (speechPart) => { talkingtoAvatar = avatarManager.GetAvatar(speechPart.character); if(speechPart.cameraInstructions != null) cameraChanged = true; });
                }

                // A skip during the section ends the conversation before any options are shown.
                if(skip)
                    break;

                int optionIndex = 0;

                bool waitingForAnswer = true;

                onNewDialog?.Invoke();
                // Repeats while the conversation wants the correct answer and the last answer was
                // wrong; options already picked stay disabled.
                while(waitingForAnswer)
                {
                    foreach(Avatar avatar in avatarManager.GetActiveAvatars())
                    {
                        if(conversation.avatarsLookAtUser)
                            avatar.LookAt(activeRig.eyeTarget);
                    }

                    PopulateOptionsDialog(optionsDialog, part);

                    // Title priority: conversation-wide header, then part header, then the generic
                    // SELECT_RESPONSE text.
                    if(!string.IsNullOrEmpty(Localisation.GetText(conversation.ID + "/response/header")))
                    {
                        optionsDialog.SetLocalisedText("Title", conversation.ID + "/response/header");
                    }
                    else if(!string.IsNullOrEmpty(Localisation.GetText(conversation.ID + "/" + part.ID + "/header")))
                    {
                        optionsDialog.SetLocalisedText("Title", conversation.ID + "/" + part.ID + "/header");
                    }
                    else
                    {
                        optionsDialog.SetLocalisedText("Title", "SELECT_RESPONSE");
                    }

                    if(AppSettings.Features.VR && talkingtoAvatar != null)
                    {
                        PositionHelper.BetweenAndBelow(optionsDialog.transform.parent, activeRig.eyeTarget, talkingtoAvatar.transform);
                    }

                    // Soft pause is blocked while options are on screen and allowed again once
                    // they hide.
                    AppSettings.SoftPauseAllowed = false;
                    optionsDialog.GetComponent<UIWindow>().SetupUIElements();
                    yield return optionsDialog.ShowCR();

                    // Holds the start time until the answer is made; it is then turned into
                    // elapsed seconds.
                    float timeStart = Time.time;
                    for(int i = 0;i < part.answers.Length;i++)
                    {
                        // Button components are enabled only after the dialog has finished
                        // showing.
                        Scenegraph.FindInChildren(optionsDialog.transform, "Option" + (i+1)).GetComponent<Button>().enabled = true;
                    }
                    
                    yield return optionsDialog.WaitForUserSelectionCR();

                    optionIndex = optionsDialog.SelectedOption;

                    // Non-chosen buttons that are still interactable are disabled so that no
                    // second press is taken.
                    for(int i = 0;i < part.answers.Length;i++)
                    {
                        Button b = Scenegraph.FindInChildren(optionsDialog.transform, "Option" + (i+1)).GetComponent<Button>();
                        if(i != optionIndex && b.interactable)
                            b.enabled = false;
                    }

                    if(optionIndex != -1)
                        yield return new WaitForSeconds(0.7f);

                    // Correctness is judged by comparing the choice with the part's best index for
                    // that choice.
                    if(optionIndex == part.GetBestAnswerIndex(optionIndex))
                    {
                        triesWithoutCorrectAnswer = 0;

                        if(conversation.showParticles)
                        {
                            AudioController.Instance.PlayUI(UISounds.Positive);
                            Scenegraph.FindInChildren(optionsDialog.transform, "Option" + (optionIndex+1)).GetComponentInChildren<ParticleSystem>().Play();
                            yield return new WaitForSeconds(2);
                        }
                    }
                    else 
                        ++triesWithoutCorrectAnswer;
                    
                    // Elapsed time includes the 0.7 s pause and the 2 s particle wait after the
                    // press.
                    timeStart = Time.time - timeStart;

                    AppSettings.SoftPauseAllowed = true;
                    yield return optionsDialog.HideCR();
                    // Set back to true because PopulateOptionsDialog cleared it.
                    inConversation = true;

                    // A skip while the options were shown ends the loop before the answer is
                    // logged.
                    if(skip) break;
                    // responseID is the 0-based choice, while the text key uses the 1-based option
                    // number.
                    responses.Add(new ReportingEvents.ConversedResponse
                    {
                        mcqID = part.ID,
                        category = part.answers[optionIndex].category,
                        time = timeStart,
                        responseID = optionIndex.ToString(), 
                        text = Localisation.GetText(LocaleIDForMCQOption(conversation, part, optionIndex+1))
                    });

                    conversation.userDialog[currentDialogPartIndex].userChoices.Add(optionIndex);
                    answeredCorrectly = optionIndex == conversation.userDialog[currentDialogPartIndex].GetBestAnswerIndex(optionIndex);
                    if(answeredCorrectly && calculateScore)
                    {
                        score += 1;
                    }

                    onAnswerGiven?.Invoke(part.answers[optionIndex].category, conversation.userDialog[currentDialogPartIndex].ID, answeredCorrectly);

                    // Cleared so that retries on this part never score.
                    calculateScore = false;

                    if(conversation.delayBeforeResponse != 0f)
                    {
                        yield return new WaitForSeconds(conversation.delayBeforeResponse);
                    }

                    // Pre feedback shows before the answer's script section, and Post feedback
                    // after it.
                    if(part.answers[optionIndex].feedbackUIOptions == ConversationAnswer.FeedbackUIOptions.Pre)
                    {
                        yield return ShowResponseDialog(part);
                    }

                    // With limitResponseRepetitions and responseRepetitions 2, the first two
                    // consecutive wrong answers play their section and the third does not.
                    if(! string.IsNullOrEmpty(part.answers[optionIndex].scriptSectionID) && (! conversation.limitResponseRepetitions || triesWithoutCorrectAnswer <= conversation.responseRepetitions))
                    {
                        ScriptSection scriptSection = FindSectionByID(part.answers[optionIndex].scriptSectionID);
                        if(scriptSection != null)
                        {
                            talkingtoAvatar = avatarManager.GetAvatar(scriptSection.parts[scriptSection.parts.Length - 1].character);

                            yield return animationManager.PlaySection(scriptSection);
                        }
                    }

                    if(part.answers[optionIndex].feedbackUIOptions == ConversationAnswer.FeedbackUIOptions.Post)
                    {
                        yield return ShowResponseDialog(part);
                    }

                    if(conversation.categorisedAnswers)
                    {
                        conversation.AddToCategoryTally(part.answers[optionIndex].category);
                        // In categorised conversations any answer ends the part, since the tally
                        // rather than correctness matters.
                        answeredCorrectly = true;
                    }
                    waitingForAnswer = !answeredCorrectly && conversation.repeatUntilCorrectAnswer;
                }

                ScriptSection afterPlay = FindSectionByID(part.afterPlay);
                if(afterPlay != null)
                    yield return animationManager.PlaySection(afterPlay, (speechPart) => { talkingtoAvatar = avatarManager.GetAvatar(speechPart.character); if(speechPart.cameraInstructions != null) cameraChanged = true; });

                // The last answer's nextQuestion decides what follows: empty moves on, RESTART or
                // STOP end the loop by moving past the last part, and any other value jumps to the
                // part with that ID.
                switch(conversation.userDialog[currentDialogPartIndex].answers[optionIndex].nextQuestion)
                {
                    case null:
                    case "":
                        ++currentDialogPartIndex;
                        break;
                    case "RESTART":
                        currentDialogPartIndex = conversation.userDialog.Count;
                        // Only RESTART sets this, so STOP ends without a restart.
                        shouldRestart = true;
                        break;
                    case "STOP":
                        currentDialogPartIndex = conversation.userDialog.Count;
                        break;
                    default:
                        currentDialogPartIndex = conversation.GetPartIndexByID(conversation.userDialog[currentDialogPartIndex].answers[optionIndex].nextQuestion);
                        break;
                }

            }

            onConversationEnded?.Invoke();

            // The result concatenates answer categories in answer order, so categories "A" then
            // "B" give "AB"; the time is the sum of per-answer times.
            ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Conversed, conversation.ID, JsonConvert.SerializeObject(new ReportingEvents.ConversedEvent{responses = responses.ToArray(), result = responses.Aggregate("", (current, next) => current + next.category), time = responses.Sum(x => x.time)}));



            // Cleared so that skip requests after the conversation fall through to the base
            // handling.
            inConversation = false;
            yield return null;
        }

        /// <summary>
        /// Instantiates addons, chooses the options dialog for VR or non-VR and sets up avatars
        /// before the conversation runs. After the conversation and review, it picks the exit port.
        /// </summary>
        protected override IEnumerator TimelineCR()
        {
            if(addons.Count > 0)
            {
                foreach(GameObject o in addons)
                {
                    Instantiate(o, addonsHolder).GetComponent<ConversationAddon>().conversationSequence = this;
                }
            }

            // Has to be set before ConversationCR, which shows this dialog and reads its status
            // text.
            optionsDialog = AppSettings.Features.VR ? optionsDialog_VR : optionsDialog_NoVR;
            avatarManager.SetupAvatarsFromScript(script);

            foreach(Avatar avatar in avatarManager.GetActiveAvatars())
            {
                if(conversation.avatarsLookAtUser)
                    avatar.LookAt(activeRig.eyeTarget);
            }

            AppSettings.SoftPauseAllowed = true;

            yield return ConversationCR();

            yield return ReviewUICR();

            // A restart exit is requested, and the category or custom exit below is then not
            // taken.
            if(shouldRestart)
            {
                nodeOwner.OnExit("restart");
                yield break;
            }


            // A categorised conversation exits on a "categories " port, either from the
            // even-distribution check or from the winning category.
            if(conversation.categorisedAnswers)
            {
                if(conversation.checkForEvenlyDistributed)
                    nodeOwner.OnExit("categories " + conversation.CheckIfCategoryTalliesAreEvenlyDistributed());
                else
                    nodeOwner.OnExit("categories " + conversation.CalculateWinningCategory());
            }
            else
            {
                // Other conversations leave the exit to onCustomExitPort listeners.
                onCustomExitPort?.Invoke();
            }
        }

        /// <summary>
        /// Adds nothing to the base post-timeline step.
        /// </summary>
        protected override IEnumerator PostTimelineCR()
        {   
            return base.PostTimelineCR();
        }

        IEnumerator ShowResponseDialog(ConversationPart userResponses)
        {
            // Uses the part's latest choice, 1-based; for example, choice 0 in part "p2" of "c1"
            // gives "c1/p2/1".
            string bestResponseID = conversation.ID + "/" + userResponses.ID + "/" + (userResponses.userChoices[userResponses.userChoices.Count-1]+1);

            // Response types other than Text and TextMessage show no popup.
            switch(conversation.response)
            {
                case Conversation.ResponsePopupEnum.Text:
                    yield return ShowTextPopup(bestResponseID);
                    break;

                case Conversation.ResponsePopupEnum.TextMessage:
                    yield return ShowTextMessagePopup(bestResponseID);
                    break;
            }
        }
        IEnumerator ShowTextPopup(string translationID)
        {
            feedbackUI.SetLocalisedText("Title", translationID + "/header");
            feedbackUI.SetLocalisedText("Description", translationID + "/text");
            feedbackUI.SetLocalisedText("Button1", translationID + "/button1");
            
            // A second button appears only in categorised conversations that have a non-blank
            // button2 text.
            if(conversation.categorisedAnswers && Localisation.GetText(translationID + "/button2").IsNullOrWhitespace() == false)
            {
                feedbackUI.gameObject.Find("Button2")?.SetActive(true);
                feedbackUI.SetLocalisedText("Button2", translationID + "/button2");
            }
            
            yield return feedbackUI.RunCR();
        }

        /// <summary>
        /// Shows the feedback as a single received phone message, and allows continuing only after
        /// that message has finished.
        /// </summary>
        IEnumerator ShowTextMessagePopup(string transationID)
        {
            PhonePopupMessages popupMessages = phonePopupDialog.GetComponentInChildren<PhonePopupMessages>();
            PhonePopupMessages.MessageFlow messageflow = new PhonePopupMessages.MessageFlow(){ 
                messageLocPrefix = Localisation.GetText(transationID + "/text"),
                showTypingMessage = false,
                delay = 0f,
                messageType = PhonePopupMessages.MessageType.Recieve,
                avatarImage = conversation.textMessageIcon,
                characaterName = Localisation.GetText(transationID + "/name")
            };
            popupMessages.messages.Add(messageflow);
            phonePopupDialog.SetLocalisedText("Button1", transationID + "/button1");
            // The continue button stays hidden until the message flow reports that it is complete.
            popupMessages.ToggleContinueButton(false);

            yield return phonePopupDialog.ShowCR();

            popupMessages.ShowNextMessage();

            yield return new WaitUntil(() => popupMessages.conversationComplete);

            popupMessages.ToggleContinueButton(true);
            yield return phonePopupDialog.WaitForUserSelectionCR();
            yield return phonePopupDialog.HideCR();

            // Clears the added message so that the next popup starts empty.
            popupMessages.ResetMessages();
        }

        /// <summary>
        /// Linear search by ID; it returns null when no section matches, so callers skip playback.
        /// </summary>
        ScriptSection FindSectionByID(string partID)
        {
            for(int i = 0;i < script.sections.Length;i++)
            {
                if(script.sections[i].ID == partID)
                    return script.sections[i];
            }

            return null;
        }

        /// <summary>
        /// Builds the 1-based option key; for example, conversation "c1", part "p1", option 2 gives
        /// "c1/p1/option2".
        /// </summary>
        public static string LocaleIDForMCQOption(Conversation conversation, ConversationPart part, int optionID) => $"{conversation.ID}/{part.ID}/option{optionID}";

        /// <summary>
        /// Fills one button per option, hides buttons without text, disables options already
        /// picked, and sets the voice phrases to the selectable options.
        /// </summary>
        void PopulateOptionsDialog(DialogUI ui, in ConversationPart part)
        {
            currentConversationPart = part;
            SetStatusText(part);

            // Skips are refused while options are being set up and shown.
            inConversation = false;

            if(!AppSettings.Features.VR)
            {
                // The part's menu side is cast onto the pivot enum; Default maps to the right
                // pivot.
                PositionForUser.CSPivot overridePivot = (PositionForUser.CSPivot)part.menuSide;
                if(part.menuSide == ConversationPart.MenuSide.Default)
                    overridePivot = PositionForUser.CSPivot.Right;
                ui.GetComponent<PositionForUser>().SetPosition(overridePivot);
            }

            phrases.Clear();
            buttons.Clear();

            Transform buttonsList = Scenegraph.FindInChildren(ui.transform, "List");

            // Children are sorted back into name order first, so child i gets option i+1's text
            // even after an earlier shuffle.
            if(conversation.randomiseAnswers)
                ResetOptionsOrder(buttonsList);

            for(int i = 0;i < buttonsList.childCount;i++)
            {
                Button b = buttonsList.GetChild(i).GetComponent<Button>();
                string phrase = Localisation.GetText(LocaleIDForMCQOption(conversation, part, i + 1));

                // A missing locale entry hides that slot, which sets how many options a part
                // shows.
                if(string.IsNullOrEmpty(phrase))
                {
                    b.gameObject.SetActive(false);
                    continue;
                }
                else
                    b.gameObject.SetActive(true);

                // Only the text before the first '|' is shown on the button, while the whole
                // string goes to voice matching.
                string [] phraseParts = phrase.Split('|');

                b.GetComponentInChildren<TextMeshProUGUI>().text = phraseParts[0];
                // Only options not yet picked on this part are clickable and joined to the voice
                // lists.
                if(part.userChoices == null || !part.userChoices.Contains(i))
                {
                    phrases.Add(phrase);
                    buttons.Add(b);
                    b.interactable = true;

                    BSButton logOnClick = b.gameObject.GetComponent<BSButton>();
                    logOnClick.enabled = true;
                }
                else

                {
                    b.interactable = false;

                    BSButton logOnClick = b.gameObject.GetComponent<BSButton>();
                    logOnClick.enabled = false;
                }
            }

            // Debug Flags
            ToggleConversationDebugFlags(ConfigManager.GetBool("conversationDebugFlags", false));

            // Shuffling happens after text assignment, so it only changes the display order.
            if(conversation.randomiseAnswers)
                ShuffleOptions(buttonsList, part.ID);

            // The detector is added on the first use only, so its listeners are attached once.
            VoicePhraseDetector voiceDetection = ui.gameObject.GetComponent<VoicePhraseDetector>();
            if(voiceDetection == null)
            {
                voiceDetection = ui.gameObject.AddComponent<VoicePhraseDetector>();
                voiceDetection.onTrigger.AddListener(VoicePhraseTrigger);
                voiceDetection.onNoMatch.AddListener(NotRecognised);
            }

            voiceDetection.Phrases = phrases.ToArray();

            // Clears the selection so that no option starts highlighted.
            EventSystem.current?.SetSelectedGameObject(null);

            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Shows or hides the debug flag objects for the current mode; when they are shown, each
        /// flag i shows answer i's category and score.
        /// </summary>
        public void ToggleConversationDebugFlags(bool conversationDebugFlagsBool)
        {
            List<GameObject> conversationDebugFlags = AppSettings.Features.VR ? vrConversationDebugFlags : nonVRConversationDebugFlags;

            // A missing list is logged and the call does nothing further.
            if(conversationDebugFlags == null)
            {
                string flagType = ((AppSettings.Features.VR) ? "vrConversationDebugFlags" : "nonVRConversationDebugFlags");
                
                Debug.LogError("[DEBUG] CONVERSATION - " + flagType + " IS NULL");
                return;
            }

            foreach(GameObject conversationDebugFlag in conversationDebugFlags)
            {
                if(conversationDebugFlag != null) conversationDebugFlag.gameObject.SetActive(conversationDebugFlagsBool);
            }
            // Turning the flags off stops here, without touching currentConversationPart.
            if(!conversationDebugFlagsBool)
                return;
            
            for(int i = 0;i < currentConversationPart.answers.Length;i++)
            {
                string category = currentConversationPart.answers[i].category;
                int score = currentConversationPart.answers[i].score;
                
                Image conversationBG = conversationDebugFlags[i].GetComponentInChildren<Image>();
                conversationBG.enabled = true;
                // A score of 1 is shown green, and any other score red.
                conversationBG.color = (score == 1) ? Color.green : Color.red;

                var conversationText = conversationDebugFlags[i].GetComponentInChildren<TextMeshProUGUI>();
                if(string.IsNullOrEmpty(category)) category = "--";
                conversationText.text = $"[ {category}, {score} ]";
                conversationText.color = (score == 1) ? Color.black : Color.white;
            }
        }

        /// <summary>
        /// Shows the part's prompt text in the options dialog's status line.
        /// </summary>
        void SetStatusText(ConversationPart part)
        {
            GameObject statusMessageObject = Scenegraph.FindInChildren(optionsDialog.transform, "StatusMessage").gameObject;
            statusMessageObject.SetActive(true);

            var statusString = Localisation.GetText(conversation.ID + "/" + part.ID + "/prompt");
            statusMessageObject.GetComponent<TMP_Text>().text = statusString;
        }

        /// <summary>
        /// Sorts the children by the last character of their names, so "Option1" to "Option9"
        /// return to numeric order.
        /// </summary>
        void ResetOptionsOrder(Transform buttonsList)
        {
            List<Transform> buttons = new List<Transform>();

            for(int i = 0;i < buttonsList.childCount;i++)
                buttons.Add(buttonsList.GetChild(i));

            buttons.Sort(delegate(Transform x, Transform y) {
                return x.name[x.name.Length - 1].CompareTo(y.name[y.name.Length - 1]);
            });

            for(int i = 0;i < buttons.Count;i++)
                buttons[i].SetSiblingIndex(i);
        }

        /// <summary>
        /// Fisher-Yates shuffle of the children's sibling order, seeded from the part ID's hash, so
        /// within one run each part keeps the same order.
        /// </summary>
        void ShuffleOptions(Transform buttonsList, string seed)
        {
            // Taken from https://stackoverflow.com/questions/273313/randomize-a-listt/1262619#1262619

            List<Transform> buttons = new List<Transform>();
            for(int i = 0;i < buttonsList.childCount;i++)
                buttons.Add(buttonsList.GetChild(i));
            
            System.Random rng = new System.Random(seed.GetHashCode());

            int n = buttons.Count;
            // Each step swaps position n with a random position in 0..n, going from the end down
            // to 1.
            while (n > 1) {
                n--;
                int k = rng.Next(n + 1);
                var value = buttons[k];
                buttons[k] = buttons[n];
                buttons[n] = value;
            }

            for(int i = 0;i < buttons.Count;i++)
            {
                buttons[i].SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Called when speech matches no phrase; the index is not used.
        /// </summary>
        void NotRecognised(int i)
        {
            StartCoroutine(NoRecognisedFeedback());
        }

        /// <summary>
        /// Plays the negative sound and shows NOT_RECOGNISED in the status line for five seconds,
        /// then hides it.
        /// </summary>
        IEnumerator NoRecognisedFeedback()
        {
            AudioController.Instance.PlayUI(UISounds.Negative);
            GameObject statusMessageObject = Scenegraph.FindInChildren(optionsDialog.transform, "StatusMessage").gameObject;
            statusMessageObject.GetComponent<TextMeshProUGUI>().text = Localisation.GetText("NOT_RECOGNISED");
            statusMessageObject.SetActive(true);
            yield return new WaitForSeconds(5);
            statusMessageObject.SetActive(false);
        }

        /// <summary>
        /// The index refers to the filtered buttons list built in PopulateOptionsDialog, so it
        /// clicks the matching still-selectable option.
        /// </summary>
        void VoicePhraseTrigger(int detectedPhraseIndex)
        {
            BSLogger.Log("Button pressed via voice was " + buttons[detectedPhraseIndex].gameObject.name, BSLogger.LogClassification.Info);

            buttons[detectedPhraseIndex].gameObject.GetComponent<BSButton>().Clicked(true);
        }

        #region ICommand Implementation
        public void OnSoftPauseStateChange(bool state)
        {
        }

        /// <summary>
        /// Voice detection on the options dialog is switched off during a hard pause and back on
        /// when it ends.
        /// </summary>
        public void OnHardPauseStateChange(bool state)
        {
            var voiceDetection = optionsDialog.gameObject.GetComponent<VoicePhraseDetector>();
            if (voiceDetection != null) voiceDetection.enabled = !state;
        }

        /// <summary>
        /// Only SkipNode is handled; it goes through the base skip request, which can then reach
        /// HandleUserSkip.
        /// </summary>
        public void Invoke(Command command)
        {
            if(command == Command.SkipNode)
            {
                RequestSkip();
            }
        }
        #endregion



        /// <summary>
        /// One line of the review checklist.
        /// </summary>
        class ResponseHistoryItem
        {
            public string dialogID;
            /// <summary>
            /// 1-based answer index within the part.
            /// </summary>
            public int responseIndex;
            /// <summary>
            /// True when the user picked this answer on any merged part; set to false after it is
            /// replayed.
            /// </summary>
            public bool userSelected;
            /// <summary>
            /// The localised feedback title, used to merge duplicate review lines.
            /// </summary>
            public string localisedString;
        }
    }
}
