/*
 * Prepares a request whose only input is a transcript, read from the session state named by the
 * transcript entry. The user ID falls back to "anonymous". The request counts as ready once the
 * transcript has non-whitespace text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Mibeza.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionTranscript : LLMActionData
    {
        [ReadOnly]
        public LLMParametersTranscript parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.transcript = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "transcript").stateID);
        }
        public override bool IsParametersSet()
        {
            return !string.IsNullOrWhiteSpace(this.parameters.transcript);
        }
    }
}
