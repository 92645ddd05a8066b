/*
 * Adds fixed integers to session state values, starting a key at its configured value when it has
 * no state yet. It then saves the session locally and exits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Mibeza.Utility;

namespace Mibeza
{
    [Node.NodeTint("#436953")]
    [CreateNodeMenu("Flow/Sum")]
    public class SessionSumNode : StepNode
    {
        [Serializable]
        public class KeyValue
        {
            public string key;
            public int value;
        }
        [SerializeField] List<KeyValue> properties = new();

        public override void OnEnter()
        {
            foreach (KeyValue prop in properties)
            {
                //before we add we check whether it exists already
                if(Singleton<ScenarioManager>.Instance.currentSession.GetState(prop.key) != null) {
                    // For example, a stored "4" plus a value of 3 gives 7. The text is then passed
                    // through GetStateString, which returns "" when there is no session.
                    int currentValue = int.Parse(Singleton<ScenarioManager>.Instance.currentSession.GetState(prop.key)) + prop.value;

                    Singleton<ScenarioManager>.Instance.currentSession.SetState(prop.key, StateManagement.GetStateString(currentValue.ToString()));
                }
                else {
                    Singleton<ScenarioManager>.Instance.currentSession.SetState(prop.key, StateManagement.GetStateString(prop.value.ToString()));
                }
            }

            Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();

            base.OnEnter();
            OnExit();
        }
    }
}
