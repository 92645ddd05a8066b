using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;

/// <summary>
/// Runs another node graph on the sequencer stack. This node's own exit is left to code outside
/// this file.
/// </summary>
[NodeTint("#216300"), CreateNodeMenu("Coach/Launch Coach")]
public class LaunchCoachNode : StepNode
{
    /*
     * --- NODE CONNECTIONS ---
     * INPUTS
     * enter => default node input
     *
     * OUTPUT PORTS
     * exit => default node exit, used when the scenario/ module is ended
     */

    #region NODE_SETUP

    public BSNodeGraph coachNodeSystem;

    #endregion


    /// <summary>
    /// this will launch the coaching node system as a sub system in its own thread
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();

        // The null argument is forwarded to PushStackAndPlay.
        Singleton<StepSequencer>.Instance.PushStackAndPlay(coachNodeSystem, null);
    }

    public override void OnExit(string exitPort = "exit")
    {
        base.OnExit(exitPort);
    }
}
