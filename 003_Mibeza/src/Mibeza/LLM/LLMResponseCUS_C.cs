/*
 * Holds a primary and a secondary result, each with its reasoning, all as strings. ReceiveResponse
 * logs the raw body, deserialises it, copies inferenceId, error and data and sets status to
 * Success. A malformed body throws out of the method after the log. SaveResponse writes the four
 * strings unchanged under the request ID plus each field's name.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseCUS_C : LLMResponseData
    {
        [ReadOnly] public LLMCUS_C data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMCUS_C();
        }

        public override void SaveResponse(string requestID)
        {
            // The keys reuse the field names, so request ID "r2" gives "r2_primary_result",
            // "r2_secondary_result_reasoning" and so on.
            ScenarioManager.Instance.currentSession.SetState(requestID + "_primary_result_reasoning", data.primary_result_reasoning);
            ScenarioManager.Instance.currentSession.SetState(requestID + "_primary_result", data.primary_result);
            ScenarioManager.Instance.currentSession.SetState(requestID + "_secondary_result_reasoning", data.secondary_result_reasoning);
            ScenarioManager.Instance.currentSession.SetState(requestID + "_secondary_result", data.secondary_result);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // The raw body is logged before parsing, so it still appears in the log when
            // deserialisation fails.
            Debug.Log("LLMResponseCUS_C: " + response.Text);
            LLMResponseCUS_C responseData = JsonConvert.DeserializeObject<LLMResponseCUS_C>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMCUS_C
    {
        public string primary_result_reasoning;
        public string primary_result;
        public string secondary_result_reasoning;
        public string secondary_result;
    }
}
