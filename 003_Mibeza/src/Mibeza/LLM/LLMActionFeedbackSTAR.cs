/*
 * Prepares a STAR feedback request the same way as the CAR variant. The answer and question come
 * from session state, and the hints and guidance are serialised to JSON from an earlier STAR
 * evaluation response.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionFeedbackSTAR : LLMActionData
    {
        [ReadOnly]
        public LLMParametersInterviewQuestionsAnswer parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.candidate_answer = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "candidate_answer").stateID);
            this.parameters.interview_question = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "interview_question").stateID);
            
            // The request named by the requestID entry must carry an
            // LLMResponseInterviewQuestionEvaluationSTAR. Any other response type becomes null
            // under the as cast, and the next line then throws.
            LLMResponseInterviewQuestionEvaluationSTAR response = LLMManager.Instance.GetLLMRequest(stateIDs.Find(x => x.parameter == "requestID").stateID).response.Response as LLMResponseInterviewQuestionEvaluationSTAR;
            this.parameters.hints = JsonConvert.SerializeObject(response.data.hints);
            this.parameters.guidance = JsonConvert.SerializeObject(response.data.guidance);
        }
        /// <summary>
        /// All four fields must contain non-whitespace text, and the first blank one returns false.
        /// </summary>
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
