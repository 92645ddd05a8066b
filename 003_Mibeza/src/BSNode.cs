/*
 * Base node whose single StepSequencer is shared by every instance through a static field.
 */
using Mibeza;
using XNode;

[Node.CreateNodeMenu(null)]
public class BSNode : Node
{
    public static StepSequencer Sequencer;
}
