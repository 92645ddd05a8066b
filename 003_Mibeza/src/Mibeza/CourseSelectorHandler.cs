/*
 * Drives the step of a content-selection flow where the user picks a course and assignment.
 * SetData, Initialise and Run are called in that order. Initialise checks the data, finds the
 * scene's ContentSelectionSequence and builds the page key that Run uses. Run shows the
 * CourseSelectionUI and registers back, selection and cancel callbacks. Each callback hides the
 * UI, writes or clears the shared ContentTracker selection, requests the next or previous panel,
 * saves the current page number and sets Done. Run itself only waits, yielding each frame until
 * that happens.
 */
using System;
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;


namespace Mibeza 
{
	public class CourseSelectorHandler : ActivityHandler 
	{
        public CourseSelectorData data;
        [SerializeField] private Button backButton;
		ContentSelectionSequence contentSelectionSequence;
        /// <summary>
        /// Key under which the sequence stores this panel's page number; it stays empty if
        /// Initialise fails validation.
        /// </summary>
        string pageID = "";
		public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "CourseSelectorData");
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            // The key is built from the panel type name alone, so every course selector with the
            // same panel type reads and writes one shared page number.
            pageID = data.panelType.ToString();
            SetState(ActivityState.Initialised);
		}

		/// <summary>
		/// Declared async void, so callers cannot await it; the end of the activity is seen only
		/// through its state becoming Done.
		/// </summary>
		public async override void Run()
		{
			SetState (ActivityState.Running);

            CourseSelectionUI courseSelectionUI = GetComponent<CourseSelectionUI>();

            if (backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    courseSelectionUI.Hide(() =>
                    {
                        // Going back clears both IDs, so no course choice carries over to the
                        // previous panel.
                        ContentTracker.selectedCourseID = null;
                        ContentTracker.selectedAssignmentID = null;
                        contentSelectionSequence.RequestPanel(data.previousPanel);
                        contentSelectionSequence.SetPanelPageNumber(pageID, courseSelectionUI.CurrentPageNumber);
                        SetState(ActivityState.Done);
                    });
                });
            }
            courseSelectionUI.OnSelection((CourseSelection selectionData) =>
            {
                courseSelectionUI.Hide(() =>
                {
                    ContentTracker.selectedCourseID = selectionData.courseID;
                    ContentTracker.selectedAssignmentID = selectionData.assignmentID;
                    contentSelectionSequence.RequestPanel(data.nextPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, courseSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            courseSelectionUI.OnCancel(() =>
            {
                courseSelectionUI.Hide(() =>
                {
                    ContentTracker.selectedCourseID = null;
                    ContentTracker.selectedAssignmentID = null;
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, courseSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            courseSelectionUI.Populate(Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig.AvailableCourses);
            courseSelectionUI.Show();
            // Restores the page that SetPanelPageNumber saved the last time this panel was left.
            courseSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);

            // Polls once per frame via Task.Yield until one of the callbacks above sets Done; any
            // other state change also ends the loop.
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        public override void SetData(ActivityData data)
        {
            this.data = (CourseSelectorData)data;
        }
    }

    
}
