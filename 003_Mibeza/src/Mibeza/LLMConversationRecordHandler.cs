/*
 * Waits for the user to choose how to reply, then collects that reply. Run subscribes
 * ProcessEvents to activity events. The action button picks typing or voice according to the
 * voiceAlternativeInput config, and the help button picks Help. Record and Type capture a sample
 * through ReportManager, store the text in LLMConversationSequence.userMessage and log it to the
 * transcript. They then request the chat API call, or a retried recording when the text is blank.
 * Help requests the tip API call instead. An exit request from the sequence ends any wait early.
 */
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace Mibeza
{
    public class LLMConversationRecordHandler : ActivityHandler
    {
        public LLMConversationRecordConfig data;
        [SerializeField] private DialogUI typeInDialogUI;
        [SerializeField] private FreeformTypeInFormHandler freeformTypeInFormHandler;
        /// <summary>
        /// Wait is the idle choice and is reset at the start of each Run; a click replaces it.
        /// </summary>
        private enum Option { Wait, Record, Help, Type }
        private Option option = Option.Wait;
        /// <summary>
        /// Stays true while a recording or typing session is open. A second action click clears it,
        /// which ends the Record loop. For example, the first click sets Record and the loop
        /// starts; the next click sets collectingData false and the recording stops.
        /// </summary>
        private bool collectingData;
        private string result;
        
        private bool voiceAlternative;
        private ReportManager reportManager;
        private LLMConversationSequence conversationSequence;
        private const string TYPE_TITLE = "dialog/voiceAltInput/panel/default";

        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError(message: "Data not set for prefab handler.");
                return;
            }

            reportManager = ReportManager.Instance;
            // The choice between typing and voice is read once here, not on each Run.
            voiceAlternative = ConfigManager.GetBool(key: "voiceAlternativeInput", defaultValue: false);

            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);

            data.llmConversationUI.UpdateButtonStates(exit: true, action: true, helpMe: true);

            result = "";
            collectingData = false;
            option = Option.Wait;

            // Subscribe to start button events
            EventsManager.Subscribe<ActivityEvent>(ProcessEvents);

            // Retry takes priority over the typing or voice instruction text.
            data.llmConversationUI.SetStatusText(data.retry ? "dialog/llmConversationUI/record/tryAgain" : (voiceAlternative ? "dialog/llmConversationUI/record/type/instruction" : "dialog/llmConversationUI/record/instruction"));
            conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();

            // If exit is requested while still waiting, no switch case matches and the handler
            // just finishes.
            while (option == Option.Wait && !conversationSequence.ExitRequested)
            {
                await Task.Yield();
            }

            switch (option)
            {
                case Option.Record:
                    await Record();
                    break;
                case Option.Help:
                    RequestHelp();
                    break;
                case Option.Type:
                    await Type();
                    break;
            }

            // Unsubscribe to start button events
            EventsManager.Unsubscribe<ActivityEvent>(ProcessEvents);

            SetState(ActivityState.Done);
        }

        public void ProcessEvents(ActivityEvent activityEvent)
        {
            switch (activityEvent.activity)
            {
                case Activity.LLMConversationActionClicked:
                    
                    option = voiceAlternative ? Option.Type : Option.Record;

                    if (collectingData)
                    {
                        collectingData = false;
                    }

                    break;
                case Activity.LLMConversationHelpMeClicked:
                    
                    option = Option.Help;
                    
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the conversation canvas and opens the type-in form. It waits for a submit, an exit
        /// request or a cleared collectingData flag, then closes the sample with the typed text as
        /// its transcript. Duration uses game time in seconds, while start and end use wall-clock
        /// time.
        /// </summary>
        private async Task<bool> Type()
        {
            reportManager.StartCollectingSample();

            data.llmConversationUI.HideCanvas(onComplete: null, delay: 0f);
            data.llmConversationUI.UpdateButtonStates(false, false, false);
            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/record/recording");
            data.llmConversationUI.UpdateRecordButtonText("dialog/llmConversationUI/record/type");
            typeInDialogUI.Show();
            freeformTypeInFormHandler.Setup();
            freeformTypeInFormHandler.SetPanelTitleText(Localisation.GetText(TYPE_TITLE));
            freeformTypeInFormHandler.SetupVRKeyboard();
            collectingData = true;

            conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();
            float startTime = Time.time;
            System.DateTime start = System.DateTime.Now;

            while (collectingData && !conversationSequence.ExitRequested && !freeformTypeInFormHandler.Submitted)
            {
                await Task.Yield();
            }

            float duration = Time.time - startTime;
            System.DateTime end = System.DateTime.Now;

            data.llmConversationUI.UpdateButtonStates(false, false, true);
            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/record/finished");
            data.llmConversationUI.UpdateRecordButtonText("dialog/llmConversationUI/record/type");

            string text = freeformTypeInFormHandler.GetText();
            // The form's text is used however the wait ended, including after an exit request.
            LLMConversationSequence.userMessage = text;
            await reportManager.StopCollectingSample(transcript: text);
            data.llmConversationUI.ShowCanvas(onComplete: null, delay: 0.1f);

            // Blank or whitespace-only input restarts the record step with retry set, so the
            // try-again prompt appears and no chat request is sent.
            if (string.IsNullOrWhiteSpace(LLMConversationSequence.userMessage))
            {
                conversationSequence.RequestRecord(retry: true);
                return false;
            }
            else
            {
                ReportManager.Instance.reportTranscript.AddTranscript(new Speaker(UserProfileManager.Instance.userProfile.ID, "user"), new Part(start, end, duration, UserProfileManager.Instance.userProfile.ID, LLMConversationSequence.userMessage));

                conversationSequence.RequestChatApicall();
                return true;
            }
        }

        /// <summary>
        /// Records until a second action click or an exit request. The sample is closed with an
        /// empty transcript, and the user's words are then read from the speech transcript that
        /// ReportManager's metrics helper produced.
        /// </summary>
        private async Task<bool> Record()
        {
            reportManager.StartCollectingSample();

            collectingData = true;

            data.llmConversationUI.UpdateIcon(true, ConversationActionType.Record);
            // The action button stays enabled during recording so the user can press it again to
            // stop.
            data.llmConversationUI.UpdateButtonStates(false, true, true);
            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/record/recording");
            data.llmConversationUI.UpdateRecordButtonText("dialog/llmConversationUI/record/buttonStop");

            conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();
            float startTime = Time.time;
            System.DateTime start = System.DateTime.Now;

            while (collectingData && !conversationSequence.ExitRequested)
            {
                await Task.Yield();
            }

            float duration = Time.time - startTime;
            System.DateTime end = System.DateTime.Now;

            data.llmConversationUI.UpdateIcon(false, ConversationActionType.Record);
            data.llmConversationUI.UpdateButtonStates(false, false, true);
            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/record/finished");
            data.llmConversationUI.UpdateRecordButtonText("dialog/llmConversationUI/record/buttonStart");
            await reportManager.StopCollectingSample(transcript: "");

            LLMConversationSequence.userMessage = reportManager.reportMetricsHelper.GetUserSpokenTranscript();

            if (string.IsNullOrWhiteSpace(LLMConversationSequence.userMessage))
            {
                conversationSequence.RequestRecord(retry: true);
                return false;
            }
            else
            {
                ReportManager.Instance.reportTranscript.AddTranscript(new Speaker(UserProfileManager.Instance.userProfile.ID, "user"), new Part(start, end, duration, UserProfileManager.Instance.userProfile.ID, LLMConversationSequence.userMessage));
                
                conversationSequence.RequestChatApicall();
                return true;
            }
        }

        /// <summary>
        /// Shows the help-requested status and asks the sequence to run the tip API call; no sample
        /// is collected on this path.
        /// </summary>
        private void RequestHelp()
        {
            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/record/helpRequested");
            
            LLMConversationSequence conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();
            
            conversationSequence.RequestTipApicall();
        }

        public override void SetData(ActivityData data)
        {
            this.data = (LLMConversationRecordConfig)data;
        }
    }
}
