/*
 * Parses a reply with keywords and a reasoning string and saves the keywords to the session as one
 * comma-joined value. ReceiveResponse wraps parsing in a try block and reports failures.
 * SaveResponse stores only the keywords, not Reasoning.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Linq;
using UnityEngine;

namespace Mibeza
{
namespace LLM
{
    [System.Serializable]
    public class LLMResponseKeywordsReasoning : LLMResponseData
    {
        [ReadOnly]
        public LLMKeywordsReasoning data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMKeywordsReasoning();
        }
        
        public override void SaveResponse(string requestID)
        {
            // The keywords are joined with a plain comma and no spaces: ["cat","dog"] becomes
            // "cat,dog". A keyword that contains a comma cannot be told apart after joining.
            string keywordsString = string.Join(",", data.keywords);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_keywords", keywordsString);
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            try
            {
                // Status is set to Success right after parsing. An exception from any later line
                // in this block still ends in Failed.
                LLMResponseKeywordsReasoning responseObj = JsonConvert.DeserializeObject<LLMResponseKeywordsReasoning>(response.Text);
                status = LLMResponseStatus.Success;
                inferenceId = responseObj.inferenceId;
                error = responseObj.error;
                data = responseObj.data;          
            }
            catch (Exception ex)
            {
                // On failure the error goes both to the dashboard and to the log. The log adds the
                // current scenario ID, graph and step names to place the failure.
                status = LLMResponseStatus.Failed;
                LLMManager.SendDashboardError(this.GetType().Name, ex.StackTrace);
                Debug.LogError(ex + $", Failed to deserialise LLM response, current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }

        }
        
    }

    [System.Serializable]
    public class LLMKeywordsReasoning
    {
        public string[] keywords;
        public string Reasoning;
    }
}
}
