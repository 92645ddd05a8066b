using Mibeza;
using Mibeza.LLM;
using System.Collections.Generic;
using UnityEngine;
using XNode;

/// <summary>
/// Runs the banked LLM conversation sequence. The exit port is chosen by the sequence's static
/// restart flag, not by the caller.
/// </summary>
[NodeTint("#b668ba"), CreateNodeMenu("LLM/LLMConversationNode"), NodeWidth(300)]
public class LLMConversationNode : StepNode
{
    #region NODE_SETUP

    #region SCRIPTS

    [SerializeField, Header("Scripts")] private Script introScript;

    [SerializeField] private Script exitScript;

    [SerializeField] private Script terminationScript;
    /// <summary>
    /// The list is handed to the sequence by reference.
    /// </summary>
    [SerializeField] private List<string> chatInitOverrides = new List<string>();

    #endregion

    /// <summary>
    ///  Connect to this output to restart the node - you need to manually reset the states you want
    /// </summary>
    [Output]
    public Empty restart;

    #endregion

    /*
     * --- NODE CONNECTIONS ---
     * INPUTS
     * enter => default node input
     *
     * OUTPUT PORTS
     * exit => when exiting via script exit
     * restart => when exiting through 3 options timeout
     */

    private const string SEQUENCE_NAME = "LLMConversation";

    private const string EXIT = "exit";

    private const string RESTART = "restart";

    public override void OnEnter()
    {
        base.OnEnter();

        var instance = InstantiateSequenceFromBank<LLMConversationSequence>(SEQUENCE_NAME);
        instance.introScript = introScript;
        instance.exitScript = exitScript;
        instance.terminationScript = terminationScript;
        // Scripts and overrides are set right after instantiation, before the sequence's next
        // frame.
        instance.chatInitOverrides = chatInitOverrides;

    }

    public override void OnExit(string exitPort = "exit")
    {
        // The flag is static, so it is shared by every conversation instance. Whatever requested
        // exit port is passed in is ignored.
        if (LLMConversationSequence.restartRequired)
        {
            base.OnExit(RESTART);

            return;
        }

        base.OnExit(EXIT);
    }
}
