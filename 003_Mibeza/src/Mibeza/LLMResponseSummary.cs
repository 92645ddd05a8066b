/*
 * Parses a reply with a summary and a validUserInput string and writes both into the current
 * session. Init clears state, ReceiveResponse fills it from JSON, and SaveResponse reads data
 * afterwards.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using System;
using UnityEngine;

namespace Mibeza
{
namespace LLM
{
    [System.Serializable]
    public class LLMResponseSummary : LLMResponseData
    {
        [ReadOnly]
        public LLMSummary data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMSummary();
        }
        
        public override void SaveResponse(string requestID)
        {
            // The keys are the request ID plus "_summary" and "_validUserInput", for example
            // "q1_summary".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_summary", data.summary);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_validUserInput", data.validUserInput);
            
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            // The JSON goes into a separate instance, whose inferenceId, error and data are copied
            // over; status becomes Success once parsing returns.
            LLMResponseSummary responseObj = JsonConvert.DeserializeObject<LLMResponseSummary>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    [System.Serializable]
    public class LLMSummary
    {
        public string summary;
        public string validUserInput;
    }
}
}
