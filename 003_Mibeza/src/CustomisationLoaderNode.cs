/*
 * Starts the sequence that loads a unit customisation. It passes either the override ID set on the
 * node or the customisation currently selected in the content tracker.
 */
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[Node.NodeTint("#0047AB"), Node.CreateNodeMenu("Customisation/CustomisationLoaderNode")]
public class CustomisationLoaderNode : StepNode
{
    [SerializeField] bool overrideCurrentCustomisation;
    [SerializeField] string overrideCustomisationID;
    private const string SEQUENCE_NAME = "GetCurrentUniqueUnitCustomisation";

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        var customisationSequence = InstantiateSequenceFromBank<GetCurrentUniqueUnitCustomisation>(SEQUENCE_NAME);
        // The override ID is used only when the flag is set; otherwise the tracker's selection is
        // used.
        customisationSequence.customisationID = overrideCurrentCustomisation ? overrideCustomisationID : ContentTracker.selectedCustomisationID;
    }
}
