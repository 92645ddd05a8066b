/*
 * Starts the evaluation sequence from the bank and gives it the node's evaluation type. OnEnter
 * makes no exit call, and OnExit only defers to the base.
 */
using Mibeza;
using UnityEngine;
using XNode;

[Node.NodeTint("#0099FF"), Node.NodeWidth(300), Node.CreateNodeMenu("BS3/Evaluation")]
public class EvaluationNode : StepNode
{
    [SerializeField] EvaluationType evaluationType;
    const string SEQUENCE_NAME = "Evaluation";

    public override void OnEnter()
    {
        base.OnEnter();
        var evaluationSequence = InstantiateSequenceFromBank<EvaluationSequence>(SEQUENCE_NAME);
        evaluationSequence.evaluationType = evaluationType;
    }

    public override void OnExit(string exitPort = "exit")
    {
        base.OnExit(exitPort);
    }
}
