/*
 * Parses the reply to the init request, stores the returned chatId as the current scenario's
 * conversation id, passes the reply messages to LLMConversationSequence, and copies the parsed
 * fields here with status Success.
 */
using Mibeza;
using Mibeza.LLM;
using UnityEngine;
using System;
using UnityEngine.Networking;
using Proyecto26;
using Mibeza.Utility;

[System.Serializable]
public class LLMConversationInitResponse : LLMConversationResponseBase
{  
    public override void ReceiveResponse(string responseString)
    {
        LLMConversationInitResponse llmres = JsonUtility.FromJson<LLMConversationInitResponse>(responseString);
        ScenarioManager.Instance.CurrentScenario.llmRequestsData.conversation.SetConversationID(llmres.chatId);
             
        LLMConversationSequence.messages = llmres.reply.data;

        chatId = llmres.chatId;
        error = llmres.error;
        reply = llmres.reply;
        status = LLMResponseStatus.Success;
    }
}
