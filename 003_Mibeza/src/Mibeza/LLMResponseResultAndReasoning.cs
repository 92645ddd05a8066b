/*
 * Parses a reply holding a result and its reasoning and saves both strings to the current session.
 * Init resets status, inferenceId, error and data. ReceiveResponse copies them from the reply's
 * JSON. SaveResponse should follow that call.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using System;
using UnityEngine;
using Mibeza;
using Mibeza.LLM;

namespace Mibeza
{
    namespace LLM
    {
    [System.Serializable]
    public class LLMResponseResultAndReasoning : LLMResponseData
    {
        [ReadOnly]
        public LLMDataResultAndReasoning data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMDataResultAndReasoning();
        }

        public override void SaveResponse(string requestID)
        {
            // Two keys are written per request, for example "q1_result" and "q1_reasoning".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_result", data.result);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_reasoning", data.reasoning);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {

            // This parses into another instance and takes over its inferenceId, error and data;
            // status becomes Success once parsing returns.
            LLMResponseResultAndReasoning responseObj = JsonConvert.DeserializeObject<LLMResponseResultAndReasoning>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;

        }
    }

    [System.Serializable]
    public class LLMDataResultAndReasoning
    {
        public string result;
        public string reasoning;
    }
    }
}
