using System.Collections.Generic;
using UnityEngine;
using System;
using Mibeza.Avatars;
using XNode;
using Mibeza.LLM;

namespace Mibeza
{
    namespace LLM
    {
    /// <summary>
    /// Pairs a polymorphic action with the states that supply its parameters.
    /// </summary>
    [System.Serializable]
    public class LLMAction
    {
        [Tooltip("The list of states that store data for action.")]
        public List<StateData> stateIDs;

        /// <summary>
        /// SerializeReference lets Unity store a subclass of LLMActionData in this field.
        /// </summary>
        [SerializeReference]
        public LLMActionData Action;
    }

    /// <summary>
    /// Base for actions sent to the middleware. Subclasses fill parameters and report readiness.
    /// </summary>
    [System.Serializable]
    public class LLMActionData
    {
        /// <summary>
        /// ActionID is used to call the correct action on the middleware. Must be identical to the one specified in the documentation for the prompt.
        /// </summary>
        [Tooltip("ActionID is used to call the correct action on the middleware. Must be identical to the one specified in the documentation for the prompt.")]
        public string actionId;

        /// <summary>
        /// Contains the information of the user that makes the call.
        /// </summary>
        [ReadOnly]
        public AvatarManager.SimpleAvatarInfo userInfo;

        /// <summary>
        /// Unique guid assigned to each end user.
        /// </summary>
        [ReadOnly]
        public string endUserId;

        /// <summary>
        /// Sets all required parameters inside the object with their correct values.
        /// </summary>
        /// <param name="stateIDs">Must contain at least the same amounts of states as parameters (or be empty).</param>
        public virtual void SetActionData(List<StateData> stateIDs) { }

        /// <summary>
        /// Is the object ready to be sent to middleware?
        /// </summary>
        /// <returns>true if everything is ready, else false.</returns>
        public virtual bool IsParametersSet() { return false; }

        /// <summary>
        /// Fills in the information of the user that makes the call.
        /// </summary>
        public void SetUserInfo()
        {
            // This replaces any earlier user info with the current avatar's info.
            userInfo = AvatarManager.GetUserAvatarInfo();
        }
    }

    }
}
