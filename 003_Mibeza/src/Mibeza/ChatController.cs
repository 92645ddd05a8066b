/*
 * Drives the chat recording UI from activity events: each ActivityEvent is mapped to a ChatState
 * and passed to ChatRecordingUI along with the state it replaces. Init, called from Awake, resets
 * to Default, writes "false" to the session's USER_REQUESTED_FINISH state and subscribes to
 * ActivityEvent. In non-VR mode with captions on, it also shifts the captions UI. OnDestroy undoes
 * the subscription and the caption shift. Once Finishing is reached, later events change nothing.
 */
using DG.Tweening;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    /// <summary>
    /// Controls changes to sprites that can only happen if
    /// specific prefabs or prefab handlers are active and changes the look of the sprites
    /// based on recorded activities.
    /// </summary>
    public class ChatController : Controller
    {
        [SerializeField] private ChatRecordingUI chatRecordingUI;

        /// <summary>
        /// Latched at Finishing: UpdateState returns before assigning once this holds Finishing.
        /// </summary>
        private ChatState currentChatState;

        private CaptionsTarget captionScreen;

        public ChatState CurrentChatState
        {
            get => currentChatState;
            set => currentChatState = value;
        }

        void Awake()
        {
            Init();
        }

        public override void Init()
        {
            base.Init();
            this.currentChatState = ChatState.Default;
            this.chatRecordingUI.SetState(this.currentChatState, ChatState.Default);
            // false.ToString().ToLower() gives "false"; the null-conditional skips the write when
            // no ScenarioManager instance exists.
            Singleton<ScenarioManager>.Instance?.currentSession.SetState("USER_REQUESTED_FINISH", false.ToString().ToLower());
            EventsManager.Subscribe<ActivityEvent>(UpdateState);

            if (!AppSettings.Features.VR && AppSettings.CaptionsEnabled)
            {
                var scriptTarget = ScriptTarget.Find("CaptionsUI");
                if (!scriptTarget)
                {
                    Debug.LogError("Could not find captions UI.");
                }
                else
                {
                    captionScreen = scriptTarget as CaptionsTarget;
                }
                // Checked separately because the found target may not be a CaptionsTarget, in
                // which case the as-cast leaves captionScreen null and no offset is applied.
                if (captionScreen)
                {
                    captionScreen.Adjust2DPosition(new Vector2(0, 155));
                }
            }
        }

        void OnDestroy()
        {
            // Pairs with the Subscribe in Init so a destroyed controller stops receiving events.
            EventsManager.Unsubscribe<ActivityEvent>(UpdateState);
            
            if (captionScreen)
            {
                captionScreen.ResetPositionToOriginal();
            }
        }

        public override void UpdateState(ActivityEvent activityEvent)
        {
            ChatState startingState = this.currentChatState;
            // Any activity not listed in the switch maps to Default.
            ChatState newStateForChat = ChatState.Default;

            switch (activityEvent.activity)
            {
                case Activity.LLMTriggered:
                    newStateForChat = ChatState.Thinking;
                    break;
                case Activity.RecordingSequenceEntered:
                    newStateForChat = ChatState.Record;
                    break;
                case Activity.RecordingVoiceStarted:
                    newStateForChat = ChatState.Recording;
                    break;
                case Activity.RecordingVoiceEnded:
                    newStateForChat = ChatState.Thinking;
                    break;
                case Activity.WatchSequenceStarted:
                    newStateForChat = ChatState.Speaking;
                    break;
                case Activity.Ending:
                    newStateForChat = ChatState.Finishing;
                    break;
                case Activity.RecordingTypingStarted:
                    newStateForChat = ChatState.Typing;
                    break;
                case Activity.RecordingTypingEnded:
                    newStateForChat = ChatState.Default;
                    break;
            }

            // if our current state is finishing, don't change anything
            if (startingState == ChatState.Finishing) return;

            currentChatState = newStateForChat;

            // Default is re-sent even when unchanged, while other states are sent only on change;
            // for example Thinking followed by Thinking updates the UI once, but Default followed
            // by Default updates it twice.
            if (currentChatState != startingState || currentChatState == ChatState.Default)
            {
                chatRecordingUI.SetState(currentChatState, startingState);
            }
        }
    }
}
