/*
 * Sends the configured LLM request, shows a busy status and icon while it runs, then hands the
 * conversation to its next step based on the request type and result. Chat and Tip requests poll
 * the conversation's chat-part response each frame until it stops Waiting or the sequence asks to
 * exit. Init requests skip that wait. Failed Chat or Tip responses go to the sequence's error
 * handlers. Other results go to the dynamic player or the help screen. The config must be assigned
 * before Initialise reads it, and the handler moves through Running to Done.
 */
using System.Threading.Tasks;
using UnityEngine;
using XNode;
using Mibeza.Activities;
using Mibeza.LLM;
using Mibeza.Utility;

namespace Mibeza
{
    public class LLMConversationApiCallHandler : ActivityHandler
    {
        public LLMConversationApiCallConfig data;

        /// <summary>
        /// A config whose IsValid check fails leaves the handler Failed, and it is not marked
        /// Initialised.
        /// </summary>
        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError(message: "Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. Completion shows only through the
        /// Done state set at the end.
        /// </summary>
        public override async void Run()
        {
            SetState(ActivityState.Running);

            data.llmConversationUI.UpdateButtonStates(exit: false, action: false, helpMe: true);

            // regardless of what triggers the request - we need to determine conversation from the mode
            LLMRequestsData currentRequestsData = ScenarioManager.Instance.CurrentScenario.llmRequestsData;
            // The wait loop and the switch below read the response status from this conversation
            // object's chatPart.
            LLMConversation conversation = currentRequestsData.GetConversation();
            LLMManager.Instance.SendConversationRequest(data.conversationRequestType, data.chatInitOverrides);

            data.llmConversationUI.SetStatusText(data.labelKey);
            data.llmConversationUI.UpdateIcon(true, ConversationActionType.Apicall);

            // The code assumes an LLMConversationSequence exists in the scene, because the loop
            // and the switch use it without a null check.
            LLMConversationSequence conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();

            // Init requests are not waited on; the intro script is requested straight after a
            // yield.
            if (data.conversationRequestType != LLMConversation.ConversationLLMRequestType.Init)
            {
                // An exit request ends the wait early. The switch then runs on whatever status is
                // current, so a still-Waiting Chat response falls through to RequestDynamicPlayer.
                while (conversation.chatPart.response.status == LLMResponseStatus.Waiting && !conversationSequence.ExitRequested)
                {
                    await Task.Yield();
                }
            }

            switch (data.conversationRequestType)
            {
                case LLMConversation.ConversationLLMRequestType.Init:
                    await Task.Yield();
                    conversationSequence.RequestScriptedPlayer(LLMConversationScriptPlayerConfig.ScriptType.Intro);
                    await Task.Yield();
                    break;
                case LLMConversation.ConversationLLMRequestType.Chat:
                    if (conversation.chatPart.response.status == LLMResponseStatus.Failed)
                    {
                        conversationSequence.ConversationReplyError();
                    }
                    else
                    {
                        conversationSequence.RequestDynamicPlayer();
                    }
                    break;
                case LLMConversation.ConversationLLMRequestType.Tip:
                    if (conversation.chatPart.response.status == LLMResponseStatus.Failed)
                    {
                        conversationSequence.HelpGenerationError();
                    }
                    else
                    {
                        conversationSequence.RequestHelpScreen(conversation.chatPart.response);
                    }
                    break;
            }

            // The API-call icon is cleared on every branch before the handler reports Done.
            data.llmConversationUI.UpdateIcon(false, ConversationActionType.Apicall);

            SetState(ActivityState.Done);
        }

        public override void SetData(ActivityData data)
        {
            this.data = (LLMConversationApiCallConfig)data;
        }
    }
}
