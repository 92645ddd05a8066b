/*
 * Asks the scenario manager to create or resume a session and exits only when that call runs its
 * callback. An exception thrown during the call is logged, and the node stays where it is.
 */
using System;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [XNode.Node.NodeTint("#658DA6")]
    [CreateNodeMenu("Lobby/Start Session")]
    public class StartSessionNode : StepNode
    {
        public override void OnEnter()
        {
            base.OnEnter();

            try
            {
                Mibeza.Utility.Singleton<ScenarioManager>.Instance.CreateOrResumeSession(() =>
                {
                    OnExit();
                    return;
                });
            }
            catch (Exception)
            {
                Debug.LogError("Failed to create a session");
            }
        }
    }
}
