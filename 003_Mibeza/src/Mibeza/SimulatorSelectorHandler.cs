/*
 * Activity handler for the simulator selection panel. Initialise checks its data, finds the
 * ContentSelectionSequence and keys page memory by the panel type name. Run wires up the back,
 * cancel and selection callbacks, restores the last page and then waits. Each exit path hides the
 * UI, requests the previous or next panel, stores the current page and sets Done, which ends Run's
 * wait loop.
 */
using System;
using System.Threading.Tasks;
using Mibeza.Activities;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Content;
using Demigiant.DemiLib;
using DG.Tweening;

namespace Mibeza
{
    public class SimulatorSelectorHandler : ActivityHandler
    {
        public SimulatorSelectorData data;
        [SerializeField] Button backButton;
        private ContentSelectionSequence contentSelectionSequence;
        private string pageID;
        
        public override void Initialise()
        {
            // On invalid data the handler is marked Failed and stops here, leaving
            // contentSelectionSequence and pageID unset.
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", nameof(SimulatorSelectorData));
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            // The panel type name keys the page map held by ContentSelectionSequence, so this
            // panel's page survives leaving and returning.
            pageID = this.data.panelType.ToString();
            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);
            var simulatorSelectionUI = GetComponent<SimulatorSelectionUI>();
            if (backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    simulatorSelectionUI.Hide(() =>
                    { 
                        ContentTracker.selectedUnitID = null;
                        contentSelectionSequence.RequestPanel(data.previousPanel);
                        contentSelectionSequence.SetPanelPageNumber(pageID, simulatorSelectionUI.CurrentPageNumber);
                        SetState(ActivityState.Done);
                    });
                });
            }
          
            simulatorSelectionUI.OnSelection(result =>
            {
                ContentTracker.selectedUnitID = result.selectedUnit.ID;
                // Captured before HandleScenarioAssetsLoad: a unit that was not downloaded when
                // selected does not advance the panel even after its download finishes, so it has
                // to be selected again.
                var launchable = result.selectedUnit.isDownloaded();
                contentSelectionSequence.HandleScenarioAssetsLoad(result.downloadable, () =>
                {
                    if (launchable)
                    {
                        simulatorSelectionUI.Hide(() => {
                            contentSelectionSequence.RequestPanel(data.nextPanel);
                            contentSelectionSequence.SetPanelPageNumber(pageID, simulatorSelectionUI.CurrentPageNumber);
                            SetState(ActivityState.Done);
                        });
                    }
                });
            });
            simulatorSelectionUI.OnCancel(() =>
            {
                simulatorSelectionUI.Hide(() => {
                    ContentTracker.selectedUnitID = null;
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, simulatorSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            simulatorSelectionUI.Populate();
            simulatorSelectionUI.Show(null);
            // Set after Populate and Show; GetPanelPageNumber returns 0 for a panel never visited.
            simulatorSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);

            // Run returns only once a back, cancel or launch path sets a state other than Running.
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
        }

        public override void SetData(ActivityData data)
        {
            // Passing any other ActivityData type throws InvalidCastException here.
            this.data = (SimulatorSelectorData)data;
        }
    }
}
