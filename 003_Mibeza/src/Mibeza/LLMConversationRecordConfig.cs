/*
 * Holds the record step's settings; retry makes the prompt show the try-again text.
 */
namespace Mibeza
{
    public class LLMConversationRecordConfig : LLMConversationActivityData
    {
        public bool retry = false;

        public override bool IsValid()
        {
            return llmConversationUI != null;
        }
    }
}
