using XNode;
using Mibeza.Utility;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Mibeza
{
    [CreateNodeMenu("Flow/Sub Graph")]
    [Node.NodeTint("#141414")]
    public class SubGraphNode : StepNode
    {
        public BSNodeGraph subGraph;
        
        public override void OnEnter()
        {
            base.OnEnter();
            Singleton<StepSequencer>.Instance?.PushStackAndPlay(subGraph);
        }

        public override void OnExit(string exitPort = "exit")
        {
            base.OnExit(exitPort);
#if UNITY_EDITOR
            EditorUtility.SetDirty(graph);
#endif
        }
    }
}
