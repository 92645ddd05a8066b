/*
 * Writes each configured key with its value resolved through mustache placeholders against the
 * current states. It then saves the session locally, marks itself current and exits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Mibeza.Utility;

namespace Mibeza
{
    [Node.NodeTint("#436953")]
    [CreateNodeMenu("Flow/Set")]
    public class SetNode : StepNode
    {
        [Serializable]
        public class KeyValue
        {
            public string key;
            public string value;
        }
        [SerializeField] List<KeyValue> properties = new();

        public override void OnEnter()
        {
            foreach (KeyValue prop in properties)
            {
                // An empty value resolves to "" through GetStateString, and the key is still
                // written.
                Singleton<ScenarioManager>.Instance.currentSession.SetState(prop.key, StateManagement.GetStateString(prop.value));
            }
            
            Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
            
            base.OnEnter();
            OnExit();
        }
    }
}
