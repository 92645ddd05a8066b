/*
 * Holds the outcome of an analysis request. Init resets status, inferenceId, error and data.
 * ReceiveResponse deserialises the body into a temporary instance, copies its fields across and
 * sets status to Success. SaveResponse stores data.analysis under the request ID plus "_analysis".
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseAnalysis : LLMResponseData
    {
        [ReadOnly] public LLMDataAnalysis data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMDataAnalysis();
        }

        public override void SaveResponse(string requestID)
        {
            ScenarioManager.Instance.currentSession.SetState(requestID + "_analysis", data.analysis);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // A deserialisation exception is not caught here, so it reaches the caller before
            // status is touched.
            LLMResponseAnalysis responseData = JsonConvert.DeserializeObject<LLMResponseAnalysis>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMDataAnalysis
    {
        public string analysis;
    }
}
