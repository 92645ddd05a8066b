/*
 * Body of a follow-up conversation request, tagged with the lowercased request type.
 */
using Mibeza;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.LLM;
using Mibeza.Avatars;
using Mibeza.Content;
using System;

[System.Serializable]
public class LLMConversationRequest : LLMConversationRequestBase
{    
    [ReadOnly] public string requestType;
    [ReadOnly] public string message = "";
    [ReadOnly] public Dictionary<string, object> meta;

    public void PrepareData(LLMConversation.ConversationLLMRequestType type)
    {
        requestType = type.ToString().ToLower();
        
        // A Tip request keeps the earlier message and meta; every other type takes the user's
        // latest message from LLMConversationSequence and starts an empty meta.
        if (type != LLMConversation.ConversationLLMRequestType.Tip)
        {
            message = LLMConversationSequence.userMessage;
            meta = new Dictionary<string, object>();
        }
    }     
    
    public override bool IsDataValid()
    {
        return true;
    }   
}
