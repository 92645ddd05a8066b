/*
 * Gathers the job role, question category and interview question from session state for an
 * interview-question request. IsParametersSet requires all three to contain non-whitespace text.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionInterviewQuestion : LLMActionData
    {
        [ReadOnly]
        public LLMParametersInterviewQuestion parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            // The ?? yields "anonymous" when no UserProfileManager instance exists and also when
            // the profile ID is null.
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.jobRole = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "jobRole").stateID);
            this.parameters.questionCategory = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "questionCategory").stateID);
            this.parameters.interviewQuestion = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "interviewQuestion").stateID);
        }
        public override bool IsParametersSet()
        {
            // The checks run in field order, and the first blank field returns false.
            if (string.IsNullOrWhiteSpace(this.parameters.jobRole))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.questionCategory))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.interviewQuestion))
                return false;
            return true;
        }
    }
}
