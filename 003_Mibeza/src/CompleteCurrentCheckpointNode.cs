/*
 * Completes the session's last passed checkpoint, saves the session locally and exits. Unless the
 * launch settings play all checkpoints, it can also move the current checkpoint to the next one in
 * the scenario's order. In that case it also reports the last passed checkpoint with the
 * percentage stored for it.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("Core/Complete Current Checkpoint"), Node.NodeTint("#875b01")]
public class CompleteCurrentCheckpointNode : StepNode
{
    ScenarioManager scenarioManager;

    public bool setCurrentCheckpointToNextInOrder;

    public override void OnEnter()
    {
        base.OnEnter();
        scenarioManager = Singleton<ScenarioManager>.Instance;

        // This runs in every case, including play-all mode, before the report branch.
        scenarioManager.currentSession.CompleteLastCheckpoint();
        
        // check if demo mode is not on
        if (!scenarioManager.GetLaunchSettings().playAllCheckpoints)
        {
            Session session = scenarioManager.currentSession;
            string lastPassedCheckpoint = session.LastPassedCheckpoint;
            float modulePercentage = session.passedCheckpoints.Find(item => item.id == lastPassedCheckpoint ).modulePercentage;
            
            if (setCurrentCheckpointToNextInOrder)
            {
                // The next checkpoint is chosen relative to the last passed one.
                scenarioManager.currentSession.SetCurrentCheckpoint(scenarioManager.CurrentScenario.GetNextCheckpointInOrderedList(lastPassedCheckpoint));
            }
            
            // The percentage is truncated here, so 12.9 is reported as 12. CheckpointNode rounds
            // up instead.
            ReportingManager.Handler.Checkpoint(lastPassedCheckpoint, (int)modulePercentage, Session.ToJson(session), (result) =>
            {
                Debug.Log(result == IReporting.ResultCode.Ok ? "Posted Checkpoint OK" : "Post checkpoint failed");
            });
        }

        scenarioManager.SaveCurrentSessionToLocalStorage();
        OnExit("exit");

    }
}
