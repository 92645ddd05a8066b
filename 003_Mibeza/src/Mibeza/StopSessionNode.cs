/*
 * When a session is active, reports it as complete and leaves it, then exits. This node does not
 * call base.OnEnter, so the graph's current node is not set to it.
 */
using UnityEngine;
using XNode;
using Mibeza.Utility;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Stop Session")]
    [Node.NodeTint("#658DA6")]
    public class StopSessionNode : StepNode
    {
        public override void OnEnter()
        {
            ScenarioManager scenarioManager = Singleton<ScenarioManager>.Instance;
            
            if (scenarioManager.currentSession != null)
            {
                ReportingManager.Handler.CompleteSession(scenarioManager.currentSession.ID, null);
                scenarioManager.LeaveCurrentSession(true);
            }

            OnExit();
        }
    }
}
