/*
 * Parses a reply whose data is a single result string and stores it in the current session. Init
 * resets to empty values. ReceiveResponse fills them from JSON before SaveResponse writes the
 * result.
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
    public class LLMResponseResult : LLMResponseData
    {
        [ReadOnly]
        public LLMDataResult data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMDataResult();
        }

        public override void SaveResponse(string requestID)
        {
            // For requestID "q1" the key is "q1_result".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_result", data.result);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {

            // This parses into a separate instance and copies three fields over; status becomes
            // Success once parsing returns.
            LLMResponseResult responseObj = JsonConvert.DeserializeObject<LLMResponseResult>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;

        }
    }

    [System.Serializable]
    public class LLMDataResult
    {
        public string result;
    }
    }
}
