/*
 * Starts the dynamic analytics sequence from the bank. OnEnter makes no exit call, and the OnExit
 * override only passes the port on to the base.
 */
using Mibeza;
using Mibeza.LLM;
using UnityEngine;
using XNode;

[Node.NodeTint("#3299a8"), Node.NodeWidth(300), Node.CreateNodeMenu("DynamicAnalysis/Dynamic Analytics Node")]
public class DynamicAnalyticsNode : StepNode
{
    const string SEQUENCE_NAME = "DynamicAnalytics";

    public override void OnEnter()
    {
        base.OnEnter();
        DynamicAnalyticsSequence dynamicAnalyticsSequence = InstantiateSequenceFromBank<DynamicAnalyticsSequence>(SEQUENCE_NAME);
    }

    public override void OnExit(string exitPort = "exit")
    {
        base.OnExit(exitPort);
    }
}
