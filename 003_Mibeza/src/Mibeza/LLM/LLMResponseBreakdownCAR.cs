/*
 * Holds a context/action/result breakdown together with a pass flag. ReceiveResponse copies
 * inferenceId, error and data from the deserialised body and sets status to Success. On any
 * exception it sets status to Failed, sends the stack trace through LLMManager.SendDashboardError
 * and logs the current scenario, graph and step. SaveResponse then writes the flag and the three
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
    public class LLMResponseBreakdownCAR : LLMResponseData
    {
        [ReadOnly] public LLMBreakdownCARData data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMBreakdownCARData();
        }

        public override void SaveResponse(string requestID)
        {
            // bool.ToString gives "True" or "False", so after ToLower the stored value is "true"
            // or "false".
            ScenarioManager.Instance.currentSession.SetState(requestID + "_result", data.result.ToString().ToLower());
            // These three keys have no request ID prefix, so each save overwrites the previous
            // breakdown's values.
            ScenarioManager.Instance.currentSession.SetState("CAR_context", data.breakdown.context);
            ScenarioManager.Instance.currentSession.SetState("CAR_action", data.breakdown.action);
            ScenarioManager.Instance.currentSession.SetState("CAR_result", data.breakdown.result);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            try
            {
                LLMResponseBreakdownCAR responseData = JsonConvert.DeserializeObject<LLMResponseBreakdownCAR>(response.Text);
                status = LLMResponseStatus.Success;
                inferenceId = responseData.inferenceId;
                error = responseData.error;
                data = responseData.data;
            }
            catch (Exception ex)
            {
                // On failure, inferenceId, error and data keep whatever values they held before.
                status = LLMResponseStatus.Failed;
                LLMManager.SendDashboardError(GetType().Name, ex.StackTrace);
                Debug.LogError($"{ex}, Failed to deserialise LLM response, current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }
        }
    }

    [Serializable]
    public class LLMBreakdownCARData
    {
        public BreakdownCARData breakdown;
        public bool result;
    }
}
