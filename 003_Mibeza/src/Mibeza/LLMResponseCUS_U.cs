/*
 * Holds one parsed middleware reply whose data has four strings: primary and secondary results,
 * each with reasoning. It then copies those strings into the current session's state. Init resets
 * status, inferenceId, error and data. ReceiveResponse fills them from the reply's JSON.
 * SaveResponse stores data under keys that start with the request ID, so it should follow
 * ReceiveResponse; otherwise it stores the null strings of the empty object Init made.
 */
using System;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using UnityEngine.Networking;
using Mibeza.Utility;
using Mibeza.LLM;

namespace Mibeza
{
namespace LLM
{
[System.Serializable]
public class LLMResponseCUS_U : LLMResponseData
{
    [ReadOnly]
    public LLMCUS_U data;

    public override void Init()
    {
        status = LLMResponseStatus.NotStarted;
        inferenceId = "";
        error = new LLMError();
           
        data = new LLMCUS_U();
    }

        /// <summary>
        /// Each key is the request ID, an underscore and the field name; requestID "q1" gives
        /// "q1_primary_result", "q1_secondary_result" and their reasoning keys.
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
            
        // The reply is parsed into a separate instance, and its inferenceId, error and data are
        // copied onto this one; status is set to Success as soon as parsing returns.
        LLMResponseCUS_U responseObj = JsonConvert.DeserializeObject<LLMResponseCUS_U>(response.Text);

        status = LLMResponseStatus.Success;

        inferenceId = responseObj.inferenceId;
        error = responseObj.error;
        data = responseObj.data;
            
    }
        
}
    [System.Serializable]
    public class LLMCUS_U
    {
        public string primary_result_reasoning;
        public string primary_result;
        public string secondary_result_reasoning;
        public string secondary_result;
    }
}
}
