/*
 * Describes a chat request's payload: whether it opens a chat or replies to one, which session
 * state holds the chat ID, and the states that feed the polymorphic ChatAction data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMChatAction
    {
        public enum ChatRequestType { Init, Reply };
        public ChatRequestType chatRequestType;

        public string chatIdState;

        [Tooltip("The list of states that store data for action.")]
        public List<StateData> stateIDs;

        [SerializeReference]
        public LLMChatActionData ChatAction;

        public string GetChatId()
        {
            return ScenarioManager.Instance?.currentSession.GetState(chatIdState);
        }
    }

    [Serializable]
    public class LLMChatActionData
    {
        public string promptName;

        public virtual void SetChatActionData(List<StateData> stateIDs)
        {
            
        }

        /// <summary>
        /// The base type always fails validation, so SendChatRequest marks a chat Failed unless
        /// ChatAction holds a derived type that overrides this.
        /// </summary>
        public virtual bool IsChatDataValid()
        {
            return false;
        }
    }
}
