/*
 * Holds the JSON key names used to read message text, emotional tone and intensity from an LLM
 * reply; valid only once the conversation UI is set.
 */
using UnityEngine.Serialization;
using XNode;
using Mibeza.LLM;
using UnityEngine;

namespace Mibeza
{
    public class LLMConversationDynamicPlayerConfig : LLMConversationActivityData
    {
        public string MESSAGE = "message";
        public string EMOTIONAL_TONE = "emotional_tone";
        public string EMOTIONAL_INTESITY = "emotional_intensity";
        
        public override bool IsValid()
        {
            return llmConversationUI != null;
        }
    }
}
