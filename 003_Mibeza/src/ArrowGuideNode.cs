using UnityEngine;
using Mibeza;
using Mibeza.Utility;
using XNode;

[CreateNodeMenu("Flow/Arrow Guide")]
public class ArrowGuideNode : StepNode
{
    public string target;
    [Tooltip("How long before this node times out and we go to the next one")]
    public float timeout;
    [Tooltip("Do you want the user to look back around?")]
    public bool lookBack;

    //do you want to look back at an alternative target instead of the head?
    public string lookBackTarget;

    //if you want to use a different id to load from the xlsl file instead of the default id
    public string localisationID;

    /// <summary>
    /// All fields are copied into a sequence instantiated from the bank under "ArrowGuide"; timeout
    /// is in whatever units ArrowGuideSequence uses.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        var arrowGuideSequence = InstantiateSequenceFromBank<ArrowGuideSequence>("ArrowGuide");
        arrowGuideSequence.target = target;
        arrowGuideSequence.lookBackTarget = lookBackTarget;
        arrowGuideSequence.lookBack = lookBack;
        arrowGuideSequence.localisationID = localisationID;
        arrowGuideSequence.timeout = timeout;
    }
}
