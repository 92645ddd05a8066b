/*
 * Extends the chat-analysis input with the avatar, user role and medical background, all read from
 * the current customisation values and sent alongside the transcript.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionRoleplayChatAnalysisInputActiveListeningHealthcare : LLMActionRoleplayChatAnalysisInput
    {
        [ReadOnly]
        public LLMParametersJSONInputActiveListeningHealthcare parameters;
        
        public override void SetActionData(List<StateData> stateIDs)
        {
            // A new object is made on each call, so customisation values from an earlier call do
            // not carry over.
            parameters = new LLMParametersJSONInputActiveListeningHealthcare();
            
            base.SetActionData(stateIDs);
            // This must come after base.SetActionData, which writes the transcript and action ID.
            // The copy moves the transcript into this class's parameters.
            parameters.transcript = base.parameters.transcript;
            this.parameters.avatar = CustomisationsStorage.GetCurrentCustomisationValue<string>("avatar");
            this.parameters.userRole = CustomisationsStorage.GetCurrentCustomisationValue<string>("userRole");
            this.parameters.medicalBackground = CustomisationsStorage.GetCurrentCustomisationValue<string>("medicalBackground");
        }
        
        public override bool IsParametersSet()
        {
            if (string.IsNullOrWhiteSpace(parameters.transcript))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.avatar))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.userRole))
                return false;
            if (string.IsNullOrWhiteSpace(parameters.medicalBackground))
                return false;
            if (string.IsNullOrWhiteSpace(actionId))
                return false;
            return true;
        }
    }
    
    [Serializable]
    public class LLMParametersJSONInputActiveListeningHealthcare : LLMParametersJSONInput
    {
        public string avatar;
        public string userRole;
        public string medicalBackground;
    }
}
