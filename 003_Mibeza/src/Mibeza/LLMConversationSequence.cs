/*
 * Runs an LLM-backed conversation as a sequence by queuing one handler request at a time and
 * starting it in an activities machine once the previous handler has finished. Init resets the
 * static conversation state shared with other code, sets the current speaker, starts
 * text-to-speech setup and then queues the Init API call. The coroutine polls each frame: when a
 * request is pending and the machine is idle, it starts the prefab mapped to the requested action
 * type. Handlers and UI chain steps through the Request methods. RequestExit ends the loop, and
 * once an exit is requested, later handler requests are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Mibeza.Activities;
using Mibeza.LLM;
using Mibeza.UI;
using Mibeza.Utility;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace Mibeza
{
    public class LLMConversationSequence : Sequence
    {
        /// <summary>
        /// Maps each ConversationActionType to a handler prefab. GetHandlerByType uses List.Find,
        /// so with duplicate types the first entry wins, and a requested type with no entry gives
        /// null, so every type that gets requested needs an entry here.
        /// </summary>
        [HeaderAttribute("Handlers")] [SerializeField]
        private List<ActionSetup> handlers = new List<ActionSetup>();

        [System.Serializable]
        public class ActionSetup
        {
            public ConversationActionType type;
            public GameObject gameObject;
        }

        /// <summary>
        /// Parent transform passed to InitialiseMachine for the handler prefab it instantiates.
        /// </summary>
        [SerializeField] private Transform handlersContainer;

        public bool ExitRequested => exitRequested;

        [HeaderAttribute("UI")] [SerializeField] private DialogUI dialogUI;
        [SerializeField] private LLMConversationUI llmConversationUI;
        [HideInInspector]
        public List<string> chatInitOverrides = new List<string>();

        private ActivitiesMachine activitiesMachine;
        /// <summary>
        /// Ends the TimelineCR loop when true; it is set only by RequestExit.
        /// </summary>
        private bool exit;
        private bool exitRequested; //this variable is used to track if user requested an exit from LLM convo.
        /// <summary>
        /// These three fields form a single pending-request slot. A second request made before the
        /// loop picks up the first overwrites it.
        /// </summary>
        private bool newActivityHandlerRequested;
        private ConversationActionType requestedActionType;
        private LLMConversationActivityData requestedActivityData;

        public const string CURRENT_SPEAKER = "currentSpeaker";

        /// <summary>
        /// Static conversation state is shared by all instances and by other classes, and Init
        /// resets every field of it for each run.
        /// </summary>
        [HideInInspector]
        public static string userMessage="";
        [HideInInspector]
        public static int currentExchangeId = 0;
        [HideInInspector] 
        public static LLMConversationMessage[] messages;
        [HideInInspector] 
        public static LLMHelpTips currentTips = new LLMHelpTips();
        [HideInInspector] 
        public static bool LLMConversationStarted = false;
        [HideInInspector] 
        public static bool LLMTerminatedChat = false;
        [HideInInspector] 
        public Script introScript;
        [HideInInspector] 
        public Script exitScript;
        [HideInInspector]
        public Script terminationScript;
        [HideInInspector] 
        public static bool restartRequired = false;
        

        /// <summary>
        /// Because this is async void, it runs synchronously only until the first incomplete await
        /// on TTSService.Initialise. TimelineCR can then subscribe and start looping before TTS is
        /// ready. The Init API call is queued only after TTS initialisation finishes.
        /// </summary>
        private async void Init()
        {
            activitiesMachine = new ActivitiesMachine();
            dialogUI.Show();
            llmConversationUI.ConfigureUI(String.Empty);
            ReportManager.Instance.Initialise();
            exit = false;
            exitRequested = false; //when restarting LLM convo
            userMessage = "";
            messages = new LLMConversationMessage[0];
            currentExchangeId = 0;
            currentTips = new LLMHelpTips();
            LLMConversationStarted = false;
            LLMTerminatedChat = false;
            restartRequired = false;
            // Only the first configured avatar becomes the current speaker. A null or empty array
            // leaves the session state unchanged.
            CharacterInfo[] charInfo = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>("avatars");
            if (charInfo != null && charInfo.Length > 0)
            {
                ScenarioManager.Instance.currentSession.SetState(CURRENT_SPEAKER, charInfo[0].avatarName);
            }
            //TTS here
            string providerName = CustomisationsStorage.GetCurrentCustomisationValue<string>("TTSProviderId");
            //if the provider name is not mentioned in the scenario
            //AZURE will be used as default.
            if (string.IsNullOrWhiteSpace(providerName) || !Enum.TryParse(providerName, out TTSProvider provider)) 
                await TTSService.Initialise(TTSProvider.Azure);
            else
                await TTSService.Initialise(provider);
            
            //init LLM here
            InitialiseConversationLLM();
        }

        /// <summary>
        /// Reacts only to the terminate-click activity and ignores every other ActivityEvent.
        /// </summary>
        public void ProcessEvents(ActivityEvent activityEvent)
        {
            if (activityEvent.activity == Activity.LLMConversationTerminateClicked)
                UserTriggeredExit();
        }

        protected override IEnumerator TimelineCR()
        {
            // Init runs before subscribing, so the statics and the activities machine exist before
            // any event can reach ProcessEvents.
            Init();
            EventsManager.Subscribe<ActivityEvent>(ProcessEvents);
            while (!exit)
            {
                // A pending request waits here until the running handler stops. The flag is
                // cleared only after the machine has been started with the stored type and data.
                if (newActivityHandlerRequested && !activitiesMachine.MachineRunning)
                {
                    activitiesMachine.InitialiseMachine(GetHandlerByType(requestedActionType).gameObject, requestedActivityData, handlersContainer);
                    activitiesMachine.StartMachine();
                    newActivityHandlerRequested = false;
                }
                yield return null;
            }
            
            // Runs only after RequestExit sets exit, so terminate clicks keep being handled for
            // the whole conversation.
            EventsManager.Unsubscribe<ActivityEvent>(ProcessEvents);
        }

        public override bool ShouldSkip()
        {
            return false;
        }

        public override bool AllowUserSkip()
        {
            return true;
        }

        /// <summary>
        /// Requests are ignored once exit or exitRequested is set. Each accepted request is given
        /// the conversation UI so the handler can drive it.
        /// </summary>
        public void RequestHandler(ConversationActionType type, LLMConversationActivityData data)
        {
            if (exitRequested || exit)
                return;
            data.llmConversationUI = llmConversationUI;
            requestedActivityData = data;
            requestedActionType = type;
            newActivityHandlerRequested = true;
        }

        public void UpdateLabelText()
        {
            
        }

        public void OnDestroy()
        {
            // The null-conditional handles destruction before Init has created the machine.
            activitiesMachine?.DestroyInstantiatedPrefab();
        }

        private ActionSetup GetHandlerByType(ConversationActionType type)
        {
            return handlers.Find(p => p.type == type);
        }
        public void RequestChatApicall()
        {
            LLMConversationApiCallConfig data = new LLMConversationApiCallConfig();
            data.conversationRequestType = LLMConversation.ConversationLLMRequestType.Chat;
            data.labelKey = "dialog/llmConversationUI/apicall/wait";
            RequestHandler(ConversationActionType.Apicall, data);
        }
        public void RequestTipApicall()
        {
            // Reuses cached tips when they belong to the current exchange. For example, tips saved
            // at exchange 3 while currentExchangeId is 3 go straight to the help screen. After the
            // id moves to 4, a new Tip API call is made.
            if (currentTips != null && currentTips.tips.Count > 0 && currentTips.exchangeId == currentExchangeId)
            {
                RequestHelpScreen(null);
                return;
            }
            LLMConversationApiCallConfig data = new LLMConversationApiCallConfig();
            data.conversationRequestType = LLMConversation.ConversationLLMRequestType.Tip;
            data.labelKey = "dialog/llmConversationUI/record/helpRequested";
            RequestHandler(ConversationActionType.Apicall, data);
        }

        public void UserTriggeredExit()
        {
            // The exit script must be requested before exitRequested is set, because
            // RequestHandler drops every request once that flag is true.
            RequestScriptedPlayer(LLMConversationScriptPlayerConfig.ScriptType.Exit);
            exitRequested = true;
        }

        public void RequestExit()
        {
            exit = true;
        }

        public void RequestDynamicPlayer()
        {
            LLMConversationDynamicPlayerConfig data = new LLMConversationDynamicPlayerConfig();
            RequestHandler(ConversationActionType.DynamicPlayer, data);
        }
        public void RequestScriptedPlayer(LLMConversationScriptPlayerConfig.ScriptType scriptType)
        {
            LLMConversationScriptPlayerConfig data = new LLMConversationScriptPlayerConfig();
            data.scriptType = scriptType;
            data.exitScript = exitScript;
            data.introScript = introScript;
            data.terminationScript = terminationScript;
            RequestHandler(ConversationActionType.ScriptedPlayer,data);
        }
        
        public void RequestRecord(bool retry = false)
        {
            LLMConversationRecordConfig data = new LLMConversationRecordConfig();
            data.retry = retry;
            RequestHandler(ConversationActionType.Record,data);
        }

        /// <summary>
        /// A successful response supplies fresh tips, a failed one raises the help error dialog,
        /// and a null response reuses currentTips.
        /// </summary>
        public void RequestHelpScreen(LLMConversationResponse response)
        {
            LLMConversationHelpScreenConfig data = new LLMConversationHelpScreenConfig();
            if (response != null && response.status == LLMResponseStatus.Success)
            {
                data.SetTips(response.reply.data);
            }
            else if(response != null && response.status == LLMResponseStatus.Failed)
            {
                HelpGenerationError();
            }
            else
            {
                data.tips = currentTips.tips;
            }
            // The help screen handler is requested only from the HideCanvas callback, once the
            // conversation canvas has hidden.
            llmConversationUI.HideCanvas(delegate ()
            {
                RequestHandler(ConversationActionType.HelpScreen, data);

            });
        }

        private void InitialiseConversationLLM()
        {
            LLMConversationApiCallConfig data = new LLMConversationApiCallConfig();
            data.conversationRequestType = LLMConversation.ConversationLLMRequestType.Init;
            // Only the Init request carries chatInitOverrides, which are set from outside through
            // the public list.
            data.chatInitOverrides = chatInitOverrides;
            data.labelKey = "dialog/llmConversationUI/init";
            RequestHandler(ConversationActionType.Apicall, data);
        }
        
        public void ConversationInitError()
        {
            // StackTrace(1, true) skips this method's own frame and includes file and line data.
            // The result is passed as the error's detail text.
            var stackTrace = new StackTrace(1, true);
            ErrorHandlingManager.Instance.HandleError("E009", stackTrace.ToString(), delegate()
            {
                // restartRequired is set before RequestExit, so it is already true when the loop
                // ends.
                restartRequired = true;
                RequestExit();
            },false);
        }
        
        public void ConversationReplyError()
        {
            var stackTrace = new StackTrace(1, true);
            ErrorHandlingManager.Instance.HandleError("E008", stackTrace.ToString(), delegate()
            {
                // Dismissing a reply error starts a new recording with retry set to false.
                RequestRecord(false);
            },false);
        }
        
        public void HelpGenerationError()
        {
            var stackTrace = new StackTrace(1, true);
            ErrorHandlingManager.Instance.HandleError("E010", stackTrace.ToString(), delegate()
            {
                RequestRecord(false);
            },false);
        }
    }
    
}
