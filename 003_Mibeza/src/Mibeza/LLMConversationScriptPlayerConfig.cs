/*
 * Selects by scriptType which of the three held scripts (intro, termination or exit) is wanted;
 * valid only once the conversation UI is set.
 */
using UnityEngine.Serialization;
using XNode;

namespace Mibeza
{
    public class LLMConversationScriptPlayerConfig : LLMConversationActivityData
    {
        public enum ScriptType
        {
            Intro = 0,
            Termination = 1,
            Exit = 2,
        }

        public ScriptType scriptType;
        public Script introScript;
        public Script exitScript;
        public Script terminationScript;
        
        public override bool IsValid()
        {
            return llmConversationUI != null;
        }
    }
}
