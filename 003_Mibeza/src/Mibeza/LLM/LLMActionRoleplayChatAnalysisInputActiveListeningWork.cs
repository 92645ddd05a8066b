/*
 * Extends the chat-analysis input with the avatar, user role, character background and
 * conversation topic, all read from the current customisation values and sent alongside the
 * transcript.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionRoleplayChatAnalysisInputActiveListeningWork : LLMActionRoleplayChatAnalysisInput
    {
        [ReadOnly]
        public LLMParametersJSONInputActiveListeningWork parameters;
        
        public override void SetActionData(List<StateData> stateIDs)
        {
            parameters = new LLMParametersJSONInputActiveListeningWork();
            
            // The base call fills base.parameters.transcript and actionId, so the copy on the next
            // line has to follow it.
            base.SetActionData(stateIDs);
            parameters.transcript = base.parameters.transcript;
            this.parameters.avatar = CustomisationsStorage.GetCurrentCustomisationValue<string>("avatar");
            this.parameters.userRole = CustomisationsStorage.GetCurrentCustomisationValue<string>("userRole");
            this.parameters.characterBackground = CustomisationsStorage.GetCurrentCustomisationValue<string>("characterBackground");
            this.parameters.conversationTopic = CustomisationsStorage.GetCurrentCustomisationValue<string>("conversationTopic");
        }
        
        /// <summary>
        /// Requires the transcript, all four customisation values and the action ID to be
        /// non-blank, and the first blank one returns false.
        /// </summary>
        public override bool IsParametersSet()
        {
            if (string.IsNullOrWhiteSpace(parameters.transcript))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.avatar))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.userRole))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.characterBackground))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.conversationTopic))
                return false;
            if (string.IsNullOrWhiteSpace(actionId))
                return false;
            return true;
        }
    }
    /// <summary>
    /// Holds the request fields, with transcript inherited from LLMParametersJSONInput.
    /// </summary>
    [Serializable]
    public class LLMParametersJSONInputActiveListeningWork : LLMParametersJSONInput
    {
        public string userRole;
        public string avatar;
        public string characterBackground;
        public string conversationTopic;
    }
}
