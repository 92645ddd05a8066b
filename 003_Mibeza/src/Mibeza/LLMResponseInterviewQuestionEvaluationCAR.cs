/*
 * Parses an interview-answer evaluation with CAR hints and good and bad guidance lists. It then
 * spreads the result across session state keys. ReceiveResponse copies inferenceId, error and data
 * from the JSON. SaveResponse writes the four hint strings, then one key per guidance entry. It
 * reads data.hints and data.guidance directly, so it expects both objects to have been filled by
 * ReceiveResponse.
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
    public class LLMResponseInterviewQuestionEvaluationCAR : LLMResponseData
    {
        [ReadOnly]
        public LLMCARHintsAndGuidance data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMCARHintsAndGuidance();
        }
        
        public override void SaveResponse(string requestID)
        {
            // Hint keys take the form requestID plus "_hints_" plus the part name, for example
            // "q1_hints_context".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_other", data.hints.other);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_context", data.hints.context);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_action", data.hints.action);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_result", data.hints.result);

            // Each entry gets its own indexed key; two good items give "q1_guidance_good_0" and
            // "q1_guidance_good_1". No count key is written, so readers must probe the indices.
            for (int i = 0; i < data.guidance.good.Length; i++)
            {
                ScenarioManager.Instance.currentSession.SetState($"{requestID}_guidance_good_{i}", data.guidance.good[i]);
            }

            for (int i = 0; i < data.guidance.bad.Length; i++)
            {
                ScenarioManager.Instance.currentSession.SetState($"{requestID}_guidance_bad_{i}", data.guidance.bad[i]);
            }
        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            // Parsing creates a separate instance whose fields are copied here; status is marked
            // Success once that returns.
            LLMResponseInterviewQuestionEvaluationCAR responseObj = JsonConvert.DeserializeObject<LLMResponseInterviewQuestionEvaluationCAR>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    /// <summary>
    /// The parsed data holds the CAR hints and the guidance lists.
    /// </summary>
    [System.Serializable]
    public class LLMCARHintsAndGuidance
    {
        public CARHint hints;
        public CARGuidance guidance;
    }

    [System.Serializable]
    public class CARHint
    {
        public string other;
        public string context;
        public string action;
        public string result;
    }

    [System.Serializable]
    public class CARGuidance
    {
        public string[] good;
        public string[] bad;
    }
}
}
