/*
 * Runs the unit-selection step for the course and assignment held in its UnitSelectorData.
 * Initialise validates the data and looks up the ContentSelectionSequence; Run looks it up again
 * into a local that the callbacks use. On selection, the unit, pathway unit and customisation IDs
 * go into ContentTracker, openCourseOverview is set, and the chosen downloadable's assets are
 * loaded. Only a unit already downloaded at selection time hides the UI and moves on to the next
 * panel. Back and cancel clear the selection and return to the previous panel, but back first asks
 * for confirmation while openCourseOverview is set. No page number is saved for this panel.
 */
using System.Threading.Tasks;
using System;
using Mibeza.Activities;
using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza 
{
	public class CourseUnitSelectorHandler : ActivityHandler 
	{
        public UnitSelectorData data;
        [SerializeField] private Button backButton;
        ContentSelectionSequence contentSelectionSequence;
		public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "UnitSelectorData");
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();

            SetState(ActivityState.Initialised);
		}

        public async override void Run()
		{
			SetState (ActivityState.Running);
            // This local hides the field of the same name, so every callback registered below uses
            // the instance found here, not the one from Initialise.
            ContentSelectionSequence contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            CourseUnitSelectionUI unitSelectionUI = GetComponent<CourseUnitSelectionUI>();
            if(backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    // While a course overview is open, back does not leave directly; the user must
                    // confirm in a popup first.
                    if (ContentTracker.openCourseOverview)
                    {
                        ShowConfirmationPopup(unitSelectionUI);
                    }
                    else
                    {
                        unitSelectionUI.Hide(() =>
                        {
                            ContentTracker.selectedUnitID = null;
                            ContentTracker.selectedUniquePathwayUnitID = null;
                            ContentTracker.restartUnit = false;
                            ContentTracker.openCourseOverview = false;
                            contentSelectionSequence.RequestPanel(data.previousPanel);
                            SetState(ActivityState.Done);
                        });
                    }
                });
            }
            unitSelectionUI.OnSelection((DownloadableSelection result) =>
            {
                ContentTracker.selectedUnitID = result.selectedUnit.ID;
                ContentTracker.selectedUniquePathwayUnitID = result.unit.id;
                ContentTracker.selectedCustomisationID = result.unit.customisationId;
                ContentTracker.openCourseOverview = true;
                // Checked before the asset load starts, so a unit that was not yet downloaded
                // stays on this panel even after the load callback runs.
                bool launchable = result.selectedUnit.isDownloaded();
                contentSelectionSequence.HandleScenarioAssetsLoad(result.downloadable, () =>
                {
                    if (launchable)
                    {
                        unitSelectionUI.Hide(() =>
                        {
                            contentSelectionSequence.RequestPanel(data.nextPanel);
                            SetState(ActivityState.Done);
                        });
                    }
                });
            });
            unitSelectionUI.OnCancel(() =>
            {
               unitSelectionUI.Hide(()=>
               {
                    ContentTracker.selectedUnitID = null;
                    ContentTracker.selectedUniquePathwayUnitID = null;
                    ContentTracker.restartUnit = false;
                    ContentTracker.openCourseOverview = false;
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    SetState(ActivityState.Done);
               });
            });
            unitSelectionUI.Populate(data.courseID,data.assignmentID);
            unitSelectionUI.Show();

            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        private void ShowConfirmationPopup(CourseUnitSelectionUI unitSelectionUI)
        {
            SystemUIManager.Show(SystemUIManager.UIType.Standard, new SystemUIManager.PopupOptions(Localisation.GetText("WARNING"), Localisation.GetText("dialog/leavePathway/description"),
                Localisation.GetText("YES"), Localisation.GetText("NO"), ""), callback: x =>
                {
                    // Only the first button (YES) acts; NO or any other result leaves the panel
                    // open.
                    if (x == 0)
                    {
                        unitSelectionUI.Hide(() =>
                        {
                            ContentTracker.openCourseOverview = false;
                            // This path ends the step by calling OnExit with "skip" on the
                            // sequencer's current step, instead of requesting a panel or setting
                            // Done on this handler.
                            Singleton<StepSequencer>.Instance.CurrentStep.OnExit("skip");
                        });
                    }
                });
        }
        public override void SetData(ActivityData data)
        {
            this.data = (UnitSelectorData)data;
        }
    }
}
