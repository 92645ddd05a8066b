/*
 * Holds one parsed middleware reply whose data has four strings: primary and secondary results,
 * each with reasoning. It then copies those strings into the current session's state. Init resets
 * status, inferenceId, error and data. ReceiveResponse fills them from the reply's JSON.
 * SaveResponse writes data under keys that start with the request ID, so it should run after
 * ReceiveResponse; otherwise it writes the null strings of the empty object Init made.
 */
using System;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.LLM;

namespace Mibeza
{
namespace LLM
{
[System.Serializable]
public class LLMResponseCUS_S : LLMResponseData
{
    [ReadOnly]
    public LLMCUS_S data;

    public override void Init()
    {
        status = LLMResponseStatus.NotStarted;
        inferenceId = "";
        error = new LLMError();
           
        data = new LLMCUS_S();
    }

        /// <summary>
        /// Each key is the request ID, an underscore and the field name, so requestID "q1" writes
        /// "q1_primary_result_reasoning", "q1_primary_result" and so on.
        /// </summary>
        public override void SaveResponse(string requestID)
        {
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_primary_result_reasoning", data.primary_result_reasoning);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_primary_result", data.primary_result);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_secondary_result_reasoning", data.secondary_result_reasoning);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_secondary_result", data.secondary_result);
            
        }
        
        public override void ReceiveResponse(ResponseHelper response)
    {
            
        // Deserializes into a new object of this same type and then copies its fields over; status
        // becomes Success once deserialization returns.
        LLMResponseCUS_S responseObj = JsonConvert.DeserializeObject<LLMResponseCUS_S>(response.Text);

        status = LLMResponseStatus.Success;

        inferenceId = responseObj.inferenceId;
        error = responseObj.error;
        data = responseObj.data;
            
    }
        
}
    [System.Serializable]
    public class LLMCUS_S
{
    public string primary_result_reasoning;
    public string primary_result;
    public string secondary_result_reasoning;
    public string secondary_result;
}
}
}
