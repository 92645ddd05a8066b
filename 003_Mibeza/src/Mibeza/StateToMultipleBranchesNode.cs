/*
 * Multi-way branch node that looks up the session state at key in values. A match at index i exits
 * through the port named "values i", so a match at 2 uses "values 2"; with no match it exits
 * through "exit". With duplicate entries, the first index wins.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch on Multiple state values")]
    [NodeWidth(320)]
    [NodeTint("#2e1940")]
    public class StateToMultipleBranchesNode : StepNode
    {
        public List<string> values = new List<string>();

        [SerializeField] private string key;

        public override void OnEnter()
        {
            base.OnEnter();
            var result = Singleton<ScenarioManager>.Instance.currentSession.GetState(key);
            
            var exitType = values.IndexOf(result) > -1 ? $"values {values.IndexOf(result)}" : "exit";
            if (values.IndexOf(result)<0)
                Debug.Log("Didn’t match any values - exited via exit");

            
            OnExit(exitType);
        }
    }
}
