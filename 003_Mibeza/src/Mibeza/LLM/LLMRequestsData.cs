/*
 * Scenario asset listing the LLM action requests, chats, feedback prompts and the conversation,
 * with lookups by ID that the managers call when sending.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.InGameEditor;

namespace Mibeza.LLM
{
    [CreateAssetMenu(fileName = "[moduleID]_LLMRequestsData", menuName = "Mibeza/LLM/LLMRequestsData", order = 1)]
    public class LLMRequestsData : ScriptableObject
    {
        [Tooltip("Leave blank if no agreement needed.")]
        public List<LLMRequest> requests;
        public List<LLMChatRequest> chats;

        public List<LLMFeedback> feedbacks;

        public LLMConversation conversation;

        /// <summary>
        /// True in demo mode or when the config key privacy/AIEnabled is true; an unset key counts
        /// as false, and every send is then marked Failed.
        /// </summary>
        public bool canUseLLM => AppSettings.DemoMode || ConfigManager.GetBool("privacy/AIEnabled", false);

        /// <summary>
        /// Each lookup returns the first entry with a matching ID, or null when none matches.
        /// </summary>
        public LLMRequest GetRequest(string requestID)
        {
            LLMRequest request = requests.Find(x => x.requestID == requestID);

            return request;
        }

        public LLMFeedback GetFeedbackRequest(string feedbackRequestID)
        {
            LLMFeedback feedbackRequest = feedbacks.Find(x => x.feedbackRequestID == feedbackRequestID);

            return feedbackRequest;
        }

        public LLMChatRequest GetChatRequest(string chatRequestID)
        {
            LLMChatRequest chatRequest = chats.Find(x => x.chatRequestID == chatRequestID);

            return chatRequest;
        }

        public LLMConversation GetConversation()
        {
            return conversation;
        }
            

    }



}
