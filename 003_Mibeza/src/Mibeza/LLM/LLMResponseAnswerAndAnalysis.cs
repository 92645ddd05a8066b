/*
 * Holds a response with an answer, an analysis and a score. ReceiveResponse copies the
 * deserialised fields and sets status to Success, while SaveResponse stores only the answer.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseAnswerAndAnalysis : LLMResponseData
    {
        [ReadOnly] public LLMAnswerAndAnalysis data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMAnswerAndAnalysis();
        }

        public override void SaveResponse(string requestID)
        {
            // analysis and score stay on data; only answer is written, under the request ID plus
            // "_answer", so "r1" gives "r1_answer".
            ScenarioManager.Instance.currentSession.SetState(requestID + "_answer", data.answer);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // Exceptions from the deserializer are not caught here, so they reach the caller.
            LLMResponseAnswerAndAnalysis responseData = JsonConvert.DeserializeObject<LLMResponseAnswerAndAnalysis>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMAnswerAndAnalysis
    {
        public string answer;
        public string analysis;
        public float score;
    }
}
