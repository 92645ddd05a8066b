/*
 * Copies the current customisation value for each listed key into the session state under the same
 * key, then exits.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using Mibeza;
using UnityEngine;
using XNode;

[Node.NodeTint("#007C6A"), Node.NodeWidth(300), Node.CreateNodeMenu("Customisation/MapParamsToStateNode")]
public class CustomisationsMapperNode : StepNode
{
    [SerializeField] List<string> keys = new List<string>();
    
    public override void OnEnter()
    {
        base.OnEnter();
        if (keys != null && keys.Count > 0)
        {
            foreach (var key in keys)
            {
                var value = CustomisationsStorage.GetCurrentCustomisationValue<string>(key); // get current set key
                
                // Keys with no value are skipped, which leaves any session state already stored
                // under them unchanged.
                if (value != null)
                { 
                    Singleton<ScenarioManager>.Instance.currentSession.SetState(key, value);
                }
            }
        }

        OnExit("exit");
    }
}
