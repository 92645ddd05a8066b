/*
 * On Start, reads the value stored under stateKey in ScenarioManager's current session and passes
 * it to a string event set in the inspector, so scene objects set themselves up from session
 * state; a session must exist by then.
 */
using System;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{

    [Serializable]
    public class SetStateStringEvent : UnityEngine.Events.UnityEvent<string>
    {
        
    }

    public class SetupFromSessionState : MonoBehaviour
    {
        [Tooltip("Key of the state we want to access")]
        [SerializeField]
        private string stateKey;

        [SerializeField]
        private SetStateStringEvent stateTarget;
        
        private void Start()
        {
            var session = Singleton<ScenarioManager>.Instance.currentSession;
            var stateValue = session.GetState(stateKey);
            stateTarget.Invoke(stateValue);
        }
    }
}
