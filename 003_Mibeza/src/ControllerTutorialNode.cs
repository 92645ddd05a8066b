/*
 * Starts the controller tutorial sequence from the sequence bank; the node itself makes no OnExit
 * call.
 */
using Mibeza;

[XNode.Node.CreateNodeMenu("Common/Controller Tutorial")]
public class ControllerTutorialNode : StepNode
{
    const string SEQUENCE_NAME = "ControllerTutorial";
    
    public override void OnEnter() {
        base.OnEnter();
        var sequence = InstantiateSequenceFromBank<ControllerTutorialSequence>(SEQUENCE_NAME);
    }
}
