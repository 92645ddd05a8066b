/*
 * Parses a reply with a list of purpose statements and writes each statement to the current
 * session under an indexed key. Init resets state, ReceiveResponse fills it from JSON, and
 * SaveResponse uses the filled data.
 */
using Mibeza.Utility;
using Mibeza.LLM;
using Newtonsoft.Json;
using Proyecto26;
using System;
using UnityEngine;

namespace Mibeza
{
namespace LLM
{
    [System.Serializable]
    public class LLMResponsePurposeStatements : LLMResponseData
    {
        [ReadOnly]
        public LLMPurposeStatements data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMPurposeStatements();
        }
        
        public override void SaveResponse(string requestID)
        {
            // Each statement gets its own key; two statements with requestID "q1" give
            // "q1_statement_0" and "q1_statement_1". No count key is written.
            for (int i = 0; i < data.purpose_statements.Length; i++)
            {
                ScenarioManager.Instance.currentSession.SetState($"{requestID}_statement_{i}", data.purpose_statements[i]);
            }
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            // The JSON is parsed into a separate instance, whose inferenceId, error and data are
            // copied onto this one.
            LLMResponsePurposeStatements responseObj = JsonConvert.DeserializeObject<LLMResponsePurposeStatements>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    [System.Serializable]
    public class LLMPurposeStatements
    {
        public string[] purpose_statements;
    }
}
}
