/*
 * Tells the report manager to put a submission, passing true, then exits immediately. Its OnExit
 * override only forwards to the base method.
 */
using Mibeza.Utility;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("DynamicAnalysis/Submission")]
    [NodeTint("#3299a8")]
    [Node.NodeWidth(300)]
    public class SubmissionNode : StepNode
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Singleton<ReportManager>.Instance.PutSubmission(true);
            OnExit();
        }

        public override void OnExit(string exitPort = "exit")
        {
            base.OnExit(exitPort);
        }
    }
}
