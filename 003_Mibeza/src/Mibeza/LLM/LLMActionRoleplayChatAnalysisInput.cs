/*
 * Prepares a chat-analysis request from a stored chat result. The transcriptID entry names a
 * session state whose value is the ID of a ChatResult in ResultStorage. That result's chat is
 * serialised to JSON as the transcript, and the action ID may be overridden from session state.
 * Subclasses call this SetActionData first and then copy the transcript out.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionRoleplayChatAnalysisInput : LLMActionData
    {
        [ReadOnly]
        public LLMParametersJSONInput parameters;
        
        private const string TRANSCRIPT_ID = "transcriptID";
        
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            ChatResult result = ResultStorage.GetResultById(Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == TRANSCRIPT_ID).stateID)) as ChatResult;
            // A missing result, or a result that is not a ChatResult, leaves transcript as it was.
            if (result != null)
            {
                parameters.transcript = JsonConvert.SerializeObject(result.chat);   
            }
            SetActionID(stateIDs);
        }
        public override bool IsParametersSet()
        {
            if (string.IsNullOrWhiteSpace(parameters.transcript))
                return false;
            if (string.IsNullOrWhiteSpace(this.actionId))
                return false;
            return true;
        }
        private void SetActionID(List<StateData> stateIDs)
        {
            // actionId changes only when an actionId entry exists and its state is non-empty.
            // Otherwise the inherited value stays.
            if (stateIDs.Exists(x => x.parameter == "actionId"))
            {
                string newActionID = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "actionId").stateID);
                if(!string.IsNullOrEmpty(newActionID))
                    this.actionId = newActionID;
            }
        }
    }

    [Serializable]
    public class LLMParametersJSONInput
    {
        public string transcript;
    }
}
