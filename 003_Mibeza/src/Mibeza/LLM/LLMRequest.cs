/*
 * Serializable records that pair an ID with a request's action and response data; the IDs are the
 * keys that LLMRequestsData and the managers search by.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Mibeza.Avatars;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMRequest
    {
        [Tooltip("This ID is used to identify the LLM requests, can be used by other classes to retrieve action or response data.")]
        public string requestID;
        public LLMAction action;
        public LLMResponse response;
    }

    [Serializable]
    public class LLMChatRequest
    {
        [Tooltip("This ID is used to identify the LLM requests, can be used by other classes to retrieve action or response data.")]
        public string chatRequestID;
        public LLMChatAction chatAction;
        public LLMChatResponse chatResponse;
    }


    /// <summary>
    /// Maps one parameter name to the session state ID that supplies its value.
    /// </summary>
    [Serializable]
    public class StateData
    {
        public string parameter;
        public string stateID;
    }
}
