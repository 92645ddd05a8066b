/*
 * Prepares a request that pairs a transcript with a question, both read from the session states
 * named by their entries in stateIDs.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionTranscriptQuestion : LLMActionData
    {
        [ReadOnly]
        public LLMParametersTranscriptQuestion parameters;
        public override void SetActionData(List<StateData> stateIDs)
        {
            // The user ID becomes "anonymous" when no profile manager instance exists or the ID is
            // null.
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.transcript = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "transcript").stateID);
            this.parameters.question = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "question").stateID);
        }
        /// <summary>
        /// Both values must hold non-whitespace text, and the transcript is checked first.
        /// </summary>
        public override bool IsParametersSet()
        {
            if (string.IsNullOrWhiteSpace(this.parameters.transcript))
                return false;
            if (string.IsNullOrWhiteSpace(this.parameters.question))
                return false;
            return true;
        }
    }
}
