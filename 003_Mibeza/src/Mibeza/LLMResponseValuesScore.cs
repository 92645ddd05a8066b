/*
 * Parses a values-scoring reply with four integer scores, an outcome and reasoning, and saves all
 * six to the current session. ReceiveResponse catches any failure while parsing or copying and
 * marks the response Failed. SaveResponse turns the scores into text before storing them.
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
    public class LLMResponseValuesScore : LLMResponseData
    {
        [ReadOnly]
        public LLMValuesScore data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMValuesScore();
        }
        
        public override void SaveResponse(string requestID)
        {
            // Each integer is written as its decimal text, so a patientFocusedScore of 4 is stored
            // as "4" under "q1_patientFocusedScore".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_patientFocusedScore", data.patientFocusedScore.ToString());
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_professionalScore", data.professionalScore.ToString());
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_compassionateScore", data.compassionateScore.ToString());
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_proactiveScore", data.proactiveScore.ToString());
            
            // The outcome and reasoning strings are stored unchanged next to the scores.
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_outcome", data.outcome);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_reasoning", data.reasoning);
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            try
            {
                // Success is set before the fields are copied. An exception on any of these lines
                // still reaches the catch block and ends as Failed.
                LLMResponseValuesScore responseObj = JsonConvert.DeserializeObject<LLMResponseValuesScore>(response.Text);
                status = LLMResponseStatus.Success;
                inferenceId = responseObj.inferenceId;
                error = responseObj.error;
                data = responseObj.data;
            }
            catch (Exception ex)
            {
                // A failure is reported to the dashboard with the stack trace, then logged with
                // the current scenario ID, graph and step.
                status = LLMResponseStatus.Failed;
                LLMManager.SendDashboardError(this.GetType().Name, ex.StackTrace);
                Debug.LogError(ex + $", Failed to deserialise LLM response, current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }
            
        }
        
    }

    [System.Serializable]
    public class LLMValuesScore
    {
        public int patientFocusedScore;
        public int professionalScore;
        public int compassionateScore;
        public int proactiveScore;
        public string outcome;
        public string reasoning;
    }
}
}
