/*
 * Builds a checkback request from the user ID, a transcript and the sections to check. Each value
 * is read from the session state named by the matching StateData entry.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionCheckback : LLMActionData
    {
        [ReadOnly]
        public LLMParametersCheckback parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            // Falls back to "anonymous" when no UserProfileManager instance exists or the profile
            // ID is null.
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.transcript = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "transcript").stateID);
            this.parameters.sectionsToCheck = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "sectionsToCheck").stateID);
        }
        public override bool IsParametersSet()
        {
            // Only the transcript is required, so an empty sectionsToCheck still passes.
            if (string.IsNullOrWhiteSpace(this.parameters.transcript))
                return false;
            return true;
        }
    }
}
