using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Config used by the LLMConversation Schedule in step sequencer if interlocutor call is requested
    /// </summary>
    public class LLMConversationApiCallConfig : LLMConversationActivityData
    {
        /// <summary>
        /// send what request for LLMApi
        /// </summary>
        public LLMConversation.ConversationLLMRequestType conversationRequestType;
        /// <summary>
        /// used to set the placeholder text of the input field
        /// </summary>
        public string labelKey;
        /// <summary>
        /// override Jsons when loading LLM chat messages
        /// </summary>
        public List<string> chatInitOverrides = new List<string>();

        /// <summary>
        /// A request type other than Unknown and a conversation UI are both needed for the call to be
        /// usable.
        /// </summary>
        public override bool IsValid()
        {
            return conversationRequestType != LLMConversation.ConversationLLMRequestType.Unknown && llmConversationUI != null;
        }
    }
}
