/*
 * Decides whether the user should pick a checkpoint in the current unit and, if so, shows the
 * checkpoint picker. When the picker is skipped, Run goes straight to the configured next panel. A
 * pick stores the checkpoint in ContentTracker and moves forward. Cancel unloads the loaded
 * scenario and its localisations and goes back to the previous panel. Initialise must run first to
 * cache the managers Run uses.
 */
using System.Threading.Tasks;
using Mibeza.Activities;
using UnityEngine;

namespace Mibeza
{
    public class CheckpointSelectorHandler : ActivityHandler
    {
        public CheckpointSelectorData data;
        
        UserProfileManager userProfileManager;
        ScenarioManager scenarioManager;

        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "CheckpointSelectorData");
                return;
            }

            userProfileManager = Utility.Singleton<UserProfileManager>.Instance;
            scenarioManager = Utility.Singleton<ScenarioManager>.Instance;
            
            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);

            UnitInfo unitInfo = Content.ContentTracker.currentUnitInfo;
            bool unitHasValidCheckpoints = unitInfo.scenario.HasCheckpoints(true);
            
            // The picker is shown only when the unit is not being restarted and has valid
            // checkpoints. It also needs either that the user has started it, outside onboarding
            // units, or that the scenario unlocks checkpoints. Example: a started, non-onboarding
            // unit with checkpoints and restartUnit false shows the picker.
            bool showCheckpointSelection = !Content.ContentTracker.restartUnit &&
                                           unitHasValidCheckpoints &&
                                           ((userProfileManager.userProfile.ModuleProgression.HasStarted(unitInfo.scenario.ID, Content.ContentTracker.selectedUniquePathwayUnitID) && !unitInfo.isOnboardingUnit) ||
                                           unitInfo.scenario.unlockedCheckpoints);
            
            ContentSelectionSequence contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            // A selected course also bypasses the picker even when the conditions above hold.
            if(!showCheckpointSelection || Content.ContentTracker.courseSelected)
            {
                // Yielding once makes the rest of Run asynchronous, so the caller regains control
                // before the next panel is requested.
                await Task.Yield();
                contentSelectionSequence.RequestPanel(data.nextPanel);
                SetState(ActivityState.Done);
                return;
            }

            // Unit localisations are loaded before the picker is populated from the scenario.
            scenarioManager.LoadUnitLocalisations(unitInfo.scenario);
            CheckpointSelectionUI checkpointSelectionUI = GetComponentInChildren<CheckpointSelectionUI>(true);
            checkpointSelectionUI.gameObject.SetActive(false);
            checkpointSelectionUI.SetCloseButtonState(false);
            checkpointSelectionUI.SetBackButtonState(true);
            

            checkpointSelectionUI.Populate(unitInfo.scenario);
            
            checkpointSelectionUI.OnSelection(checkpointNode =>
            {
                checkpointSelectionUI.Hide(() =>
                {
                    Content.ContentTracker.selectedCheckpoint = checkpointNode;
                    contentSelectionSequence.RequestPanel(data.nextPanel);
                    SetState(ActivityState.Done);
                });
            });

            checkpointSelectionUI.OnCancel(() =>
            {
                checkpointSelectionUI.Hide(() =>
                {
                    // Cancel tears down what was loaded for this unit and clears any earlier
                    // checkpoint choice before returning to the previous panel.
                    scenarioManager.UnloadCurrentSession();
                    scenarioManager.UnloadModuleLocalisations(null);
                    AddressablesManager.UnloadScenario();
                    Content.ContentTracker.selectedCheckpoint = null;
                    contentSelectionSequence.ResetLanguage();
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    SetState(ActivityState.Done);
                });
            });
            
            checkpointSelectionUI.Show();

            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }

            SetState(ActivityState.Done);
        }

        public override void SetData(ActivityData data)
        {
            this.data = (CheckpointSelectorData) data;
        }
    }
}
