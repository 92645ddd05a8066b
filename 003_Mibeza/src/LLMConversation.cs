/*
 * Holds one LLM conversation's state: an id, an init request/response pair, a chat
 * request/response pair and a terminate flag. PrepLLMConversation clears the id and flag and
 * replaces both parts with newly prepared objects, discarding earlier request and response data.
 * The init response later sets the id from the server's chatId through SetConversationID.
 */
using Mibeza.Avatars;
using Mibeza.Content;
using Mibeza.Utility;
using System;
using UnityEngine;

[Serializable]
public class LLMConversation
{
    [ReadOnly] public string id;
    public LLMConversationInitPart initPart;
    public LLMConversationChatPart chatPart;
    [ReadOnly] public bool terminate;

    /// <summary>
    /// Names the kind of request; LLMConversationRequest sends the lowercased name, so Chat becomes
    /// "chat".
    /// </summary>
    public enum ConversationLLMRequestType
    {
        Unknown,
        Init,
        Chat,
        Tip
    }
    
    public void PrepLLMConversation() {
        id = "";
        terminate = false;
        
        initPart = new LLMConversationInitPart();
        initPart.PreparePart();

        chatPart = new LLMConversationChatPart();
        chatPart.PreparePart();
    }
    
    public void SetConversationID(string conversationID)
    {
        id = conversationID;
    }
}

[Serializable]
public class  LLMConversationInitPart
{
    public LLMConversationInitRequest request;
    public LLMConversationInitResponse response;

    public void PreparePart()
    {
        request = new LLMConversationInitRequest();
        response = new LLMConversationInitResponse();
    }
}

[Serializable]
public class LLMConversationChatPart
{
    public LLMConversationRequest request;
    public LLMConversationResponse response;

    public void PreparePart()
    {
        request = new LLMConversationRequest();
        response = new LLMConversationResponse();
    }
}
