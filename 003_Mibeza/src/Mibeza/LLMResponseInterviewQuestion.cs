/*
 * Parses a reply that produces an interview question and stores parts of it in the current
 * session. Init resets status, inferenceId, error and data to empty values. ReceiveResponse fills
 * them from the reply's JSON. SaveResponse then writes data's strings under keys built from the
 * request ID, so it should run after ReceiveResponse.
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
    public class LLMResponseInterviewQuestion : LLMResponseData
    {
        [ReadOnly]
        public LLMInterviewQuestion data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMInterviewQuestion();
        }
        
        public override void SaveResponse(string requestID)
        {
            // Four data fields are stored, for example "q1_validUserInput" and "q1_jobRole" for
            // requestID "q1"; questionCategories stays only on this object.
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_validUserInput", data.validUserInput);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_interviewQuestion", data.interviewQuestion);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_jobRole", data.jobRole);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_categoryChoice", data.categoryChoice);
            
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            
            // The reply is parsed into another instance, and its inferenceId, error and data are
            // copied here; status is set to Success once parsing returns.
            LLMResponseInterviewQuestion responseObj = JsonConvert.DeserializeObject<LLMResponseInterviewQuestion>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    [System.Serializable]
    public class LLMInterviewQuestion
    {
        public string validUserInput;
        public string jobRole;
        public string[] questionCategories;
        public string categoryChoice;
        public string interviewQuestion;
    }

}
}
