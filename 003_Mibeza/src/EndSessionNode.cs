/*
 * Exits straight away without calling base.OnEnter or doing any other work.
 */
using XNode;
using Mibeza;

[Node.NodeTint("#875b01")]
public class EndSessionNode : StepNode
{
    public override void OnEnter()
    {
        OnExit("exit");
    }

}
