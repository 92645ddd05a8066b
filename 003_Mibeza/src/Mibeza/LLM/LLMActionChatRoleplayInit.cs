/*
 * Fills the data that starts a roleplay chat, taken from the running scenario session, the
 * localisation system and the user's avatar. Each StateData maps a parameter name to a session
 * state ID, and the value stored under that ID fills the matching field. IsChatDataValid then
 * decides whether the request may go out.
 */
using System;
using System.Collections.Generic;
using Mibeza.Avatars;
using Mibeza.Utility;
using I2.Loc;
using UnityEngine;
using static Mibeza.Avatars.AvatarManager;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionChatRoleplayInit : LLMChatActionData
    {
        [ReadOnly]
        public string message;
        [ReadOnly]
        public string lang;
        [ReadOnly]
        public string customisation;
        [ReadOnly]
        public SimpleAvatarInfo userInfo;

        public override void SetChatActionData(List<StateData> stateIDs)
        {
            // If no ScenarioManager instance exists, the null-conditional chain yields null
            // without running the lookup inside GetState.
            this.message = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "message").stateID);
            this.customisation = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "customisation").stateID);
            this.lang = LocalizationManager.CurrentLanguageCode;

            userInfo = AvatarManager.GetUserAvatarInfo();

            GetPromptName(stateIDs);

        }

        public override bool IsChatDataValid()
        {
            if (string.IsNullOrEmpty(lang))
            {
                return false;
            }

            if (string.IsNullOrEmpty(customisation))
            {
                return false;
            }

            // GetPromptName replaces promptName only with a non-empty value, so otherwise the
            // value it already held decides this check.
            if (string.IsNullOrEmpty(promptName))
            {
                return false;
            }
            
            return true;
        }

        private void GetPromptName(List<StateData> stateIDs)
        {
            if (stateIDs.Exists(x => x.parameter == "promptName"))
            {
                string newPromptName = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "promptName").stateID);
                if (!string.IsNullOrEmpty(newPromptName))
                    this.promptName = newPromptName;
            }
        }

    }
}
