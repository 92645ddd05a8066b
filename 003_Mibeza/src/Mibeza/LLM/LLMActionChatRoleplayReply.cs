/*
 * Gathers the inputs for a chat reply action from session state. SetChatActionData reads the state
 * named by the "message" entry into message, then lets GetPromptName replace promptName from an
 * optional "promptName" entry. IsChatDataValid accepts the action only when promptName ends up
 * non-empty.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    /// <summary>
    /// Similar to LLMActionChatRoleplay, but for scenarios where user replies to influencer so there's no initial message
    /// </summary>
    [Serializable]
    public class LLMActionChatRoleplayReply : LLMChatActionData
    {
        [ReadOnly] public string message;

        /// <summary>
        /// stateIDs must contain a "message" entry, because Find returns null without one and
        /// reading stateID from that null throws.
        /// </summary>
        public override void SetChatActionData(List<StateData> stateIDs)
        {
            // Prompt inputs
            message = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "message").stateID);
            GetPromptName(stateIDs);
        }

        /// <summary>
        /// If there is no entry, or its state is null or empty, the existing promptName is kept.
        /// </summary>
        private void GetPromptName(List<StateData> stateIDs)
        {
            if (stateIDs.Exists(x => x.parameter == "promptName"))
            {
                string newPromptName = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "promptName").stateID);
                if (!string.IsNullOrEmpty(newPromptName))
                {
                    promptName = newPromptName;
                }
            }
        }

        public override bool IsChatDataValid()
        {
            if (string.IsNullOrEmpty(promptName))
            {
                return false;
            }
            return true;
        }

    }
}
