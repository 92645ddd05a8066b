/*
 * Holds a situation/task/action/result breakdown together with a pass flag. ReceiveResponse copies
 * inferenceId, error and data from the deserialised body and sets status to Success. On any
 * exception it sets status to Failed, sends the stack trace through LLMManager.SendDashboardError
 * and logs the current scenario, graph and step. SaveResponse writes the flag and the four
 * breakdown parts to session state.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseBreakdownSTAR : LLMResponseData
    {
        [ReadOnly] public LLMBreakdownSTARData data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMBreakdownSTARData();
        }

        public override void SaveResponse(string requestID)
        {
            // The flag is stored in lowercase, so true is saved as "true" rather than "True".
            ScenarioManager.Instance.currentSession.SetState(requestID + "_result", data.result.ToString().ToLower());
            // The four STAR keys have no request ID prefix, so each save overwrites the values
            // from the previous breakdown.
            ScenarioManager.Instance.currentSession.SetState("STAR_situation", data.breakdown.situation);
            ScenarioManager.Instance.currentSession.SetState("STAR_task", data.breakdown.task);
            ScenarioManager.Instance.currentSession.SetState("STAR_action", data.breakdown.action);
            ScenarioManager.Instance.currentSession.SetState("STAR_result", data.breakdown.result);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            try
            {
                LLMResponseBreakdownSTAR responseData = JsonConvert.DeserializeObject<LLMResponseBreakdownSTAR>(response.Text);
                status = LLMResponseStatus.Success;
                inferenceId = responseData.inferenceId;
                error = responseData.error;
                data = responseData.data;
            }
            catch (Exception ex)
            {
                // On failure, inferenceId, error and data keep their earlier values, and only
                // status shows that the response failed.
                status = LLMResponseStatus.Failed;
                LLMManager.SendDashboardError(GetType().Name, ex.StackTrace);
                Debug.LogError($"{ex}, Failed to deserialise LLM response, current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }
        }
    }

    [Serializable]
    public class LLMBreakdownSTARData
    {
        public BreakdownSTARData breakdown;
        public bool result;
    }
}
