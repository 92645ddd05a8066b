using Mibeza;
using UnityEngine;
using XNode;
using Mibeza.Utility;

/// <summary>
/// Starts the feedback survey sequence, which decides when the node exits.
/// </summary>
[Node.CreateNodeMenu("Common/Feedback Survey")]
public class FeedbackNode : StepNode
{
    public Feedback feedbackSetup;

    const string SEQUENCE_NAME = "Feedback";

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();
        var feedbackSequence = InstantiateSequenceFromBank<FeedbackSequence>(SEQUENCE_NAME);
        feedbackSequence.feedbackSetup = feedbackSetup;
    }

}
