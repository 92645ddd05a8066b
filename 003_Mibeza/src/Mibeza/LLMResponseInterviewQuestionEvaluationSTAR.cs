/*
 * Parses an interview-answer evaluation with STAR hints and good and bad guidance lists, then
 * writes it into session state. ReceiveResponse copies inferenceId, error and data from the
 * reply's JSON. SaveResponse stores the five hint strings and then one indexed key per guidance
 * entry. It dereferences data.hints and data.guidance, so it should follow a ReceiveResponse that
 * filled them.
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
    public class LLMResponseInterviewQuestionEvaluationSTAR : LLMResponseData
    {
        [ReadOnly]
        public LLMSTARHintsAndGuidance data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMSTARHintsAndGuidance();
        }
        
        public override void SaveResponse(string requestID)
        {
            // Hints are written under requestID plus "_hints_" plus the part name: other,
            // situation, task, action and result.
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_other", data.hints.other);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_situation", data.hints.situation);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_task", data.hints.task);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_action", data.hints.action);
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_hints_result", data.hints.result);

            // One key is written per array entry; for example, three bad items give
            // "q1_guidance_bad_0" through "q1_guidance_bad_2". No length key is stored alongside
            // them.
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
            // The parsed instance is discarded after its inferenceId, error and data are copied;
            // status is Success once parsing returns.
            LLMResponseInterviewQuestionEvaluationSTAR responseObj = JsonConvert.DeserializeObject<LLMResponseInterviewQuestionEvaluationSTAR>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    /// <summary>
    /// The parsed data holds the STAR hints and the guidance lists.
    /// </summary>
    [System.Serializable]
    public class LLMSTARHintsAndGuidance
    {
        public STARHint hints;
        public STARGuidance guidance;
    }

    [System.Serializable]
    public class STARHint
    {
        public string other;
        public string situation;
        public string task;
        public string action;
        public string result;
    }

    [System.Serializable]
    public class STARGuidance
    {
        public string[] good;
        public string[] bad;
    }
}
}
