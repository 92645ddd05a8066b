/*
 * Holds the state of an action reply: a polymorphic data object with status, inference ID and
 * error, filled as a send moves from Waiting to its outcome. The receive and init hooks are empty
 * virtuals here, while ReceiveError is shared and marks any failure Failed.
 */
using Proyecto26;
using System;
using UnityEngine;
using Mibeza.InGameEditor;

namespace Mibeza.LLM
{

    [Serializable]
    public class LLMResponse
    {
        [SerializeReference]
        public LLMResponseData Response;

    }

    [Serializable]
    public class LLMResponseData
    {
        [ReadOnly]
        public LLMResponseStatus status;

        /// <summary>
        /// Read by SendFeedbackRequest to tie a feedback score to this reply.
        /// </summary>
        [ReadOnly]
        public string inferenceId;

        [ReadOnly]
        public LLMError error;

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
            string jsonString = (ex as RequestException)?.Response;

            LLMResponseData tempResponse = null;
            try
            {
                tempResponse = string.IsNullOrEmpty(jsonString) ? null : JsonUtility.FromJson<LLMResponseData>(jsonString);
            }
            catch (ArgumentException)
            {
                // A body that is not JSON carries no error fields.
            }
            error = tempResponse?.error;
            status = LLMResponseStatus.Failed;

            // promptID is the action ID passed by LLMActionManager.
            LLMManager.SendDashboardError(promptID, ex.StackTrace);

            Debug.LogError("LLM LLMResponse failed. " + jsonString);
        }
    }
}
