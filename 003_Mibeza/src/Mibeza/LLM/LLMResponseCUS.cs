/*
 * Holds an off-topic flag, a score, an analysis and a hidden-path flag. ReceiveResponse copies the
 * deserialised data and sets status to Success, and it does not catch exceptions. SaveResponse
 * writes all four values under keys that begin with the request ID.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseCUS : LLMResponseData
    {
        [ReadOnly] public LLMCUS data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMCUS();
        }

        public override void SaveResponse(string requestID)
        {
            // Flags are stored as lowercase "true" or "false" and the score as its decimal text,
            // so offtopic false and cusScore 7 are saved as "false" and "7".
            ScenarioManager.Instance.currentSession.SetState(requestID + "_offtopic", data.offtopic.ToString().ToLower());
            ScenarioManager.Instance.currentSession.SetState(requestID + "_cusScore", data.cusScore.ToString());
            ScenarioManager.Instance.currentSession.SetState(requestID + "_cusAnalysis", data.cusAnalysis);
            ScenarioManager.Instance.currentSession.SetState(requestID + "_hiddenPath", data.hiddenPath.ToString().ToLower());
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            LLMResponseCUS responseData = JsonConvert.DeserializeObject<LLMResponseCUS>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMCUS
    {
        public bool offtopic;
        public string cusAnalysis;
        /// <summary>
        /// This is read from JSON as a whole number and saved as text.
        /// </summary>
        public int cusScore;
        public bool hiddenPath;
    }
}
