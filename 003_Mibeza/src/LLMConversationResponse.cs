/*
 * Handles a chat reply: passes its messages to LLMConversationSequence, reads a terminate flag
 * from the metadata, and copies the parsed fields here with status Success.
 */
using Mibeza;
using Mibeza.LLM;
using UnityEngine;

[System.Serializable]
public class LLMConversationResponse : LLMConversationResponseBase
{ 
    public override void ReceiveResponse(string responseString)
    {
        LLMConversationInitResponse llmres = JsonUtility.FromJson<LLMConversationInitResponse>(responseString);
        LLMConversationSequence.messages = llmres.reply.data;

        //Here we obtain meta data to allow the server to inform us if the conversation has completed.
        string terminateFlag = llmres.reply.GetMetaValue("terminate");

        // Only a non-empty terminate value changes the flag; "TRUE" in any case sets it true, any
        // other value false, and no value leaves it as it was.
        if (llmres.reply.meta != null && !string.IsNullOrEmpty(terminateFlag))
        {
            LLMConversationSequence.LLMTerminatedChat = string.Equals(terminateFlag, "true", System.StringComparison.OrdinalIgnoreCase);
        }

        chatId = llmres.chatId;
        error = llmres.error;
        reply = llmres.reply;
        status = LLMResponseStatus.Success;
    }
}
