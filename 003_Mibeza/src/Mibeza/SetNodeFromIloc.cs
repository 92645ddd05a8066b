/*
 * Stores localised text in session states: each entry's value is a localisation ID looked up
 * through Localisation.GetText, and the text is stored under the entry's key. The session is then
 * saved locally and the node exits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Mibeza.Utility;

namespace Mibeza
{
    [Node.NodeTint("#436953")]
    [CreateNodeMenu("Flow/Set from Iloc ID")]
    public class SetNodeFromIloc : StepNode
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
                var toSet = Localisation.GetText(prop.value, true);
                Singleton<ScenarioManager>.Instance.currentSession.SetState(prop.key, toSet);
            }
            
            Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
            
            base.OnEnter();
            OnExit();
        }
    }
}
