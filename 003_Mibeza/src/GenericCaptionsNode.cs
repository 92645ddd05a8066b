/*
 * Shows a list of captions by creating the GenericCaptions sequence from the bank and handing it
 * this node's caption list; no exit is taken here.
 */
using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using XNode;

[NodeWidth(280), CreateNodeMenu("Common/Generic Captions")]
public class GenericCaptionsNode : StepNode
{
    [SerializeField] private List<GenericCaption> genericCaptions;

    private const string SEQUENCE_NAME = "GenericCaptions";

    public override void OnEnter()
    {
        base.OnEnter();
        
        var captionsSequence = InstantiateSequenceFromBank<GenericCaptionsSequence>(SEQUENCE_NAME);
        captionsSequence.genericCaptions =  genericCaptions;
    }
}
