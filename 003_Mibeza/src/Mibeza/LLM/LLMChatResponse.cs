/*
 * Holds the state of a chat reply: a polymorphic data object whose status, error and chat ID are
 * filled as a request goes from Waiting to its outcome. The receive and init hooks are empty
 * virtuals here, while ReceiveError is shared and turns any failure into status Failed.
 */
using Proyecto26;
using System;
using UnityEngine;
using Mibeza.InGameEditor;

namespace Mibeza.LLM
{

    [Serializable]
    public class LLMChatResponse
    {
        [SerializeReference]
        public LLMChatResponseData ChatResponse;

    }

    [Serializable]
    public class LLMChatResponseData
    {
        [ReadOnly]
        public LLMResponseStatus status;

        [ReadOnly]
        public LLMError error;

        [ReadOnly]
        public string chatId;

        public virtual void SaveResponse(string requestID)
        {

        }


        public virtual void ReceiveResponse(ResponseHelper response)
        {

        }

        public virtual void Init()
        {

        }

        public void ReceiveError(Exception ex, string promptID)
        {
            // Only a RequestException carries a response body; any other exception leaves
            // jsonString null and error null.
            string jsonString = (ex as RequestException)?.Response;

            LLMChatResponseData tempResponse = null;
            try
            {
                // The body is read into this same type only to lift its error object.
                tempResponse = string.IsNullOrEmpty(jsonString) ? null : JsonUtility.FromJson<LLMChatResponseData>(jsonString);
            }
            catch (ArgumentException)
            {
                // A body that is not JSON carries no error fields.
            }
            error = tempResponse?.error;
            status = LLMResponseStatus.Failed;

            LLMManager.SendDashboardError(promptID, ex.StackTrace);

            Debug.LogError("LLM Chat LLMResponse failed. " + jsonString);
        }
    }
}
