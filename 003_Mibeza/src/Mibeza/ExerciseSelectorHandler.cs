/*
 * Runs the exercise-selection step of the content flow. Initialise validates the data, finds the
 * scene's ContentSelectionSequence and keys the saved page number by panel type name. Run prepares
 * and shows the ExerciseSelectionUI, restores its page and registers callbacks. Selection records
 * the unit ID and loads the chosen downloadable's assets, moving to the next panel only if the
 * unit was downloaded when picked. Back and cancel clear the unit ID and the exercise filters and
 * return to the previous panel. Every exit path saves the page number and sets Done, which ends
 * Run's per-frame wait.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Mibeza.Activities;
using Mibeza.Content;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza 
{
	public class ExerciseSelectorHandler : ActivityHandler 
	{
        public ExerciseSelectorData data;
        [SerializeField] private Button backButton;
        ContentSelectionSequence contentSelectionSequence;
        string pageID = "";

		public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "ExerciseSelectorData");
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            pageID = data.panelType.ToString();
            SetState(ActivityState.Initialised);
		}

        public async override void Run()
		{
			SetState (ActivityState.Running);
            
            ExerciseSelectionUI exerciseSelectionUI = GetComponent<ExerciseSelectionUI>();
            if (backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    exerciseSelectionUI.Hide(() =>
                    {
                        ContentTracker.selectedUnitID = null;
                        // The filters are replaced with a fresh empty list rather than null, so
                        // leaving this panel drops every exercise filter.
                        ContentTracker.exerciseFilters = new List<string>();
                        contentSelectionSequence.RequestPanel(data.previousPanel);
                        contentSelectionSequence.SetPanelPageNumber(pageID, exerciseSelectionUI.CurrentPageNumber);
                        SetState(ActivityState.Done);
                    });
                });
            }
            exerciseSelectionUI.OnSelection((DownloadableSelection result) =>
            {
                ContentTracker.selectedUnitID = result.selectedUnit.ID;
                // Evaluated before the asset load, so if the unit was not yet downloaded, the load
                // callback keeps this panel open.
                bool launchable = result.selectedUnit.isDownloaded();
                contentSelectionSequence.HandleScenarioAssetsLoad(result.downloadable, () =>
                {
                    if (launchable)
                    {
                        exerciseSelectionUI.Hide(() =>
                        {
                            contentSelectionSequence.RequestPanel(data.nextPanel);
                            contentSelectionSequence.SetPanelPageNumber(pageID, exerciseSelectionUI.CurrentPageNumber);
                            SetState(ActivityState.Done);
                        });
                    }
                });
            });
            exerciseSelectionUI.OnCancel(() =>
            {
                exerciseSelectionUI.Hide(()=>
                {
                    ContentTracker.selectedUnitID = null;
                    ContentTracker.exerciseFilters = new List<string>();
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, exerciseSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });

            // SetupPopup takes the place of a Populate call here; no content list is passed in.
            exerciseSelectionUI.SetupPopup();
            exerciseSelectionUI.Show();
            exerciseSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);
            // Waits one frame at a time until a callback moves the state off Running.
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        public override void SetData(ActivityData data)
        {
            this.data = (ExerciseSelectorData)data;
        }
    }

    
}
