/*
 * Shows a checkpoint selection popup and jumps the scenario to the checkpoint the user picks. When
 * the launch settings play all checkpoints, no popup appears and the node exits. Otherwise the
 * popup is created under the sequencer, filled from the current scenario and shown with soft pause
 * on. When the user selects a checkpoint, the popup hides, and only after hiding does the cleanup
 * run and playback restart from the chosen node.
 */
using Mibeza;
using Mibeza.Avatars;
using Mibeza.VR;
using UnityEngine;
using Mibeza.Utility;
using XNode;

[Node.NodeTint("#875b01"), Node.CreateNodeMenu("Core/Checkpoint Selection")]
public class CheckpointSelectionNode : StepNode
{
    public GameObject checkpointSelectionNode;
    public bool showCloseButton;

    public override void OnEnter()
    {
        base.OnEnter();

        var sm = Singleton<ScenarioManager>.Instance;

        if (sm.GetLaunchSettings().playAllCheckpoints)
        {
            OnExit("exit");
            return;
        }
        
        // The popup is parented to the shared sequencer's transform.
        UIPanelPopup checkpointSelectionPopup = GameObject.Instantiate(checkpointSelectionNode, Sequencer.transform).GetComponent<UIPanelPopup>();
        CheckpointSelectionUI checkpointSelection = checkpointSelectionPopup.GetComponentInChildren<CheckpointSelectionUI>();
        checkpointSelection.SetCloseButtonState(showCloseButton);
        checkpointSelection.Populate(sm.CurrentScenario);
        MenuActions.SetSoftPauseState(true);
        checkpointSelectionPopup.Show();

        // This path never calls OnExit. Play continues from the chosen checkpoint node in the
        // scenario graph instead.
        checkpointSelection.OnSelection((checkpointNode) =>
            {
                // hide popup
                checkpointSelectionPopup.Hide(() =>
                {
                    var scenario = sm.CurrentScenario;
                    
                    // clear existing sequences
                    Singleton<StepSequencer>.Instance?.AbortCurrentSequence();
                    // go to specific checkpoint
                    Singleton<StepSequencer>.Instance?.PopToTopOfStackAndPlay(scenario.graph, checkpointNode);

                    // remove all active prompters
                    ProgressionControls.UnsubscribeAll();

                    // delete all the avatars that are doing stuff
                    var avatarManager = Singleton<AvatarManager>.Instance;
                    foreach (var avatar in avatarManager.GetActiveAvatars(true))
                    {
                        avatar.Say(null);
                        avatar.SetToIdleAnimation();
                    }
                    // After the avatars are reset, the camera goes back to the user's avatar in
                    // embodied view.
                    Singleton<PlayerRigManager>.Instance.ActiveRig.SwitchToAvatarsPoV(avatarManager.GetUserAvatar(), PlayerRig.PoVMode.Embodied);

                    // Soft pause is lifted only after the jump and the cleanup, matching the call
                    // that turned it on before Show.
                    MenuActions.SetSoftPauseState(false);
                    
                    // clean up so for next loop we don't have same checkpoints in the list
                    checkpointSelection.RemoveCheckpointsFromMenu();
                });
        });
    }
}
