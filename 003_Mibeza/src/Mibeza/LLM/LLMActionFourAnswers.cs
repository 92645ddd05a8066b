/*
 * Collects up to four answers from session state, one per answer_N entry, for a request that takes
 * four answers. The user ID falls back to "anonymous" when no profile is available.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionFourAnswers : LLMActionData
    {
        [ReadOnly]
        public LLMParametersFourAnswers parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.answer_1 = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "answer_1").stateID);
            this.parameters.answer_2 = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "answer_2").stateID);
            this.parameters.answer_3 = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "answer_3").stateID);
            this.parameters.answer_4 = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "answer_4").stateID);
        }
        public override bool IsParametersSet()
        {
            // Passes when at least one answer has text. With only answer_3 filled it returns true,
            // and with all four blank it returns false.
            return !string.IsNullOrWhiteSpace(parameters.answer_1) || !string.IsNullOrWhiteSpace(parameters.answer_2) || 
                   !string.IsNullOrWhiteSpace(parameters.answer_3) || !string.IsNullOrWhiteSpace(parameters.answer_4);
        }
    }
}
