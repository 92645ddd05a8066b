using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using XNode;
using Mibeza.Utility;

/// <summary>
/// The conversation sequence drives the exit; the restart port is used when an answer's
/// NextQuestion is RESTART.
/// </summary>
[Node.CreateNodeMenu("Common/Conversation")]
public class ConversationNode : StepNode
{
    const string SEQUENCE_NAME = "Conversation";

    [Output]
    public Empty restart;
    public Conversation conversation;
    public List<GameObject> conversationAddonsPrefabs; // list of prefabs that will be instantiated as addons to the conversation box. The input is done automatically in the node graph

    [Tooltip("If true, the conversation node can be restarted. This will create a dynamic port on the conversation node. The restart can be triggered from the answer in the conversation data object. (use a keyword RESTART in NextQuestion field)")]
    public bool enableRestart;

    public List<string> categories = new List<string>();

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();
        var conversationSequence = InstantiateSequenceFromBank<ConversationSequence>(SEQUENCE_NAME);
        conversationSequence.conversation = conversation;
        // Only the conversation and addons are passed on; enableRestart and categories are not
        // given to the sequence.
        conversationSequence.addons = conversationAddonsPrefabs;
    }
}
