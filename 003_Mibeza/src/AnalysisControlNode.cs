/*
 * Runs the chosen analysis action with the given UI config and then leaves the node. When the
 * voiceAlternativeInput config flag is on, it uses the voiceAlternativeInput port if that port is
 * connected, otherwise "exit". If neither is connected, it does not exit.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[CreateNodeMenu("Analysis/Control")]
public class AnalysisControlNode : StepNode
{
    public AnalysisActionType nodeAction;
    public AnalysisUIConfig analysisUIConfig;

    [Tooltip("Connect this port to 'Analysis Review' Node")]
    [Output]
    public Empty voiceAlternativeInput;

    public override void OnEnter()
    {
        base.OnEnter();
        var analysisManager = Singleton<PerformanceAnalysisManager>.Instance;
        analysisManager.CallAnalysisAction(nodeAction, analysisUIConfig);

        if (ConfigManager.GetBool("voiceAlternativeInput", false))
        {
            string[] potentialExitPaths = new string[] { "voiceAlternativeInput", "exit" };
            foreach (var path in potentialExitPaths)
            {
                if (GetOutputPort(path).IsConnected)
                {
                    OnExit(path);
                    break;
                }
            }
        }
        else
            OnExit("exit");
    }
}
