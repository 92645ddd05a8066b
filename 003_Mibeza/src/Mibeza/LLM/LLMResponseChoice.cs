/*
 * Holds a single choice string. ReceiveResponse copies the deserialised inferenceId, error and
 * data and sets status to Success. SaveResponse stores data.choice under the request ID plus
 * "_choice", so request ID "step4" gives "step4_choice".
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseChoice : LLMResponseData
    {
        [ReadOnly] public LLMChoice data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMChoice();
        }

        public override void SaveResponse(string requestID)
        {
            ScenarioManager.Instance.currentSession.SetState(requestID + "_choice", data.choice);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // Exceptions from the deserializer are not caught here, so they reach the caller.
            LLMResponseChoice responseData = JsonConvert.DeserializeObject<LLMResponseChoice>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMChoice
    {
        public string choice;
    }
}
