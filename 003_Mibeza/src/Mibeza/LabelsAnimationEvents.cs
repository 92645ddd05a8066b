using UnityEngine;

namespace Mibeza
{
    // This script is used to call methods in the ChatRecordingUI and LLMConversationSequence scripts from the animation events in the animation clips.
    public class LabelsAnimationEvents : MonoBehaviour
    {
        public void ChatControllerStatusLabelUpdateEvent()
        {
            var chatRecordingUI = FindObjectOfType<ChatRecordingUI>();
            if (chatRecordingUI != null)
            {
                chatRecordingUI.UpdateLabelText();
            }
        }
        public void LLMConversationLabelUpdateEvent()
        {
            var llmConversation = FindObjectOfType<LLMConversationSequence>();
            if (llmConversation != null)
            {
                llmConversation.UpdateLabelText();
            }
        }
    }
}
