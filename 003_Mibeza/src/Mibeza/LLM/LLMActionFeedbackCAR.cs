/*
 * Prepares a CAR feedback request for an interview answer. The answer and question come from
 * session state. Hints and guidance come from the response of an earlier request and are stored as
 * JSON strings. IsParametersSet requires all four to be non-blank.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using Microsoft.CognitiveServices.Speech;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionFeedbackCAR : LLMActionData
    {
        [ReadOnly]
        public LLMParametersInterviewQuestionsAnswer parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.candidate_answer = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "candidate_answer").stateID);
            this.parameters.interview_question = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "interview_question").stateID);
            
            // The requestID entry's stateID is used directly as the request ID, not as a session
            // state key. The as cast gives null unless that request holds a CAR evaluation
            // response, and the next line relies on it.
            LLMResponseInterviewQuestionEvaluationCAR response = LLMManager.Instance.GetLLMRequest(stateIDs.Find(x => x.parameter == "requestID").stateID).response.Response as LLMResponseInterviewQuestionEvaluationCAR;
            this.parameters.hints = JsonConvert.SerializeObject(response.data.hints);
            this.parameters.guidance = JsonConvert.SerializeObject(response.data.guidance);
        }
        public override bool IsParametersSet()
        {
            if (string.IsNullOrWhiteSpace(this.parameters.candidate_answer))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.interview_question))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.hints))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.guidance))
                return false;
            return true;
        }
    }
}
