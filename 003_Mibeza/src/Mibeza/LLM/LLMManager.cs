/*
 * Single entry point for LLM work, forwarding action, feedback, chat and conversation calls to
 * three sub-managers, each reached through its own lazily created singleton. It also sends LLM
 * errors to the dashboard reporter.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.InGameEditor;

namespace Mibeza.LLM
{
    public class LLMManager
    {
        public enum PromptType { Action, Chat }

        /// <summary>
        /// These read Instance on every access, so the sub-managers are created on first use rather
        /// than when LLMManager is.
        /// </summary>
        private LLMActionManager ActionManager => LLMActionManager.Instance;
        private LLMChatManager chatManager => LLMChatManager.Instance;
        private LLMConversationManager conversationManager => LLMConversationManager.Instance;

        private static LLMManager instance;
        public static LLMManager Instance => instance ?? (instance = (new LLMManager()));

        public const string AnonymousUserID = "anonymous";

        const string LLM_ERROR = "LLM error";

        private LLMManager()
        {
            instance = this;
        }

        public LLMRequest GetLLMRequest(string requestID)
        {
            return ActionManager.GetLLMRequest(requestID);
        }

        public LLMChatRequest GetLLMChatRequest(string chatRequestID)
        {
            return chatManager.GetLLMChatRequest(chatRequestID);
        }

        public void SendActionRequest(string requestID)
        {
            ActionManager.SendActionRequest(requestID);
        }

        public void SendFeedbackRequest(string feedbackRequestID, LLMFeedbackScore feedbackScore)
        {
            ActionManager.SendFeedbackRequest(feedbackRequestID, feedbackScore);
        }

        public void SendChatRequest(string chatRequestID)
        {
            chatManager.SendChatRequest(chatRequestID);
        }

        public void SendConversationRequest(LLMConversation.ConversationLLMRequestType requestType, List<string> chatInitOverrides = null)
        {
            conversationManager.SendConversationRequest(requestType, chatInitOverrides);
        }

        /// <summary>
        /// The context is set as metadata only around the send and then blanked, so later reports
        /// do not carry this error's context; for example, a chat failure reports its promptName
        /// here.
        /// </summary>
        public static void SendDashboardError(string context, string stackTrace)
        {
            DashboardReporter.SetUserMetadata(LLM_ERROR, context);
            DashboardReporter.Send(LLM_ERROR, stackTrace);
            DashboardReporter.SetUserMetadata(LLM_ERROR, "");
        }

    }
}
