/*
 * Marks an entry point of the graph. Its single exit port leads to the first step, and ExitNode
 * finds that step and records which of its input ports the link arrives at.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Start")]
    [Node.NodeTint("#658DA6")]
    public class StartNode : Node
    {
        [Output]
        public Empty exit;

        [Tooltip("Should be blank for the main start point, but if you set an ID you can use it for testing")]

        public string id;

        public StepNode ExitNode
        {
            get
            {
                NodePort port = GetOutputPort("exit");
                // Returns null with a warning when the exit is unconnected, so callers must handle
                // a missing first step.
                if (!port.IsConnected)
                {
                    UnityEngine.Debug.LogWarning("Node isn't connected");
                    return null;
                }
                StepNode node = port.Connection.node as StepNode;
                node.inputPortName = port.Connection.fieldName;
                return node;
            }
        }
    }
}
