/*
 * Plays an arbitrary prefab as this node's sequence: it is instantiated under the sequencer's
 * transform, and its Sequence component is given this node as owner. With no prefab, or no
 * Sequence on it, the node takes no exit.
 */
using System;
using Mibeza;
using UnityEngine;
using UnityEngine.Playables;
using XNode;
using Random = UnityEngine.Random;


[CreateNodeMenu("Core/Generic Step Node"), NodeTint("#5555ff")]
public class GenericStepNode : StepNode
{
    public GameObject prefab;
    public override void OnEnter()
    {
        base.OnEnter();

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
