/*
 * Instantiates the prefab as this node's sequence, the same way GenericStepNode does. It adds
 * coach, learner and browse output ports as extra routes out of the node.
 */
using Mibeza;
using UnityEngine;
using XNode;

/// <summary>
/// Get Started flow allows user to skip the onboarding or last module sequence
/// </summary>
[CreateNodeMenu("Lobby/Get Started")]
public class GetStartedNode : StepNode
{
    [Output]
    public Empty coach;
    [Output]
    public Empty learner;
    [Output]
    public Empty browse;

    public GameObject prefab;

    public override void OnEnter()
    {
        base.OnEnter();

        // Without a prefab the node remains entered and takes no exit.
        if (!prefab)
            return;

        sequenceGO = UnityEngine.Object.Instantiate(prefab, BSNode.Sequencer.transform, true);
        sequence = sequenceGO.GetComponent<Sequence>();
        if (sequence == null)
        {
            Debug.LogError("The sequence prefab could not be created - does it have a Sequence component on it?");
            return;
        }

        sequence.nodeOwner = this;
    }
}
