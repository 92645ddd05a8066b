/*
 * Parses an SBAR assessment reply, with an off-topic flag, an analysis text and an integer score.
 * It stores all three in the current session as strings. ReceiveResponse fills data from JSON
 * before SaveResponse converts and writes it.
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
    public class LLMResponseSBAR : LLMResponseData
    {
        [ReadOnly]
        public LLMSBAR data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMSBAR();
        }
        
        public override void SaveResponse(string requestID)
        {
            // bool.ToString gives "True" or "False", so ToLower turns these into "true" or "false"
            // before they are stored.
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_offtopic", data.offtopic.ToString().ToLower());
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_sbarAnalysis", data.sbarAnalysis);
            // The integer score is stored as text, for example 7 becomes "7" under "q1_sbarScore".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_sbarScore", data.sbarScore.ToString());
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            // Parsing fills a separate instance, whose fields are copied here; status becomes
            // Success once that returns.
            LLMResponseSBAR responseObj = JsonConvert.DeserializeObject<LLMResponseSBAR>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    [System.Serializable]
    public class LLMSBAR
    {
        public bool offtopic;
        public string sbarAnalysis;
        public int sbarScore;
    }
}
}
