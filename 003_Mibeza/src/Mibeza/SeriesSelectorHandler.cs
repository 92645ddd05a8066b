/*
 * Runs the series-selection step of the content flow. Initialise validates the data, finds the
 * ContentSelectionSequence and keys the saved page number by panel type name. Run populates and
 * shows the SeriesSelectionUI, restores its page and registers callbacks that each hide the UI
 * before acting. Selection stores the chosen series ID in ContentTracker and requests the next
 * panel, while back and cancel clear that ID and request the previous one. Each callback then
 * saves the page number and sets Done, which ends Run's per-frame wait.
 */
using System;
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza 
{
	public class SeriesSelectorHandler : ActivityHandler 
	{
        public SeriesSelectorData data;
        [SerializeField] private Button backButton;
        ContentSelectionSequence contentSelectionSequence;
        string pageID = "";
        public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "SeriesSelectorData");
                return;
            }
			contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
			pageID = data.panelType.ToString();
			SetState(ActivityState.Initialised);
		}

		public async override void Run()
		{
			SetState (ActivityState.Running);
            
            SeriesSelectionUI seriesSelectionUI = GetComponent<SeriesSelectionUI>();
            if (backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    seriesSelectionUI.Hide(() =>
                    {
                        ContentTracker.selectedSeriesID = null;
                        contentSelectionSequence.RequestPanel(data.previousPanel);
                        contentSelectionSequence.SetPanelPageNumber(pageID, seriesSelectionUI.CurrentPageNumber);
                        SetState(ActivityState.Done);
                    });
                });
            }
            // Unlike the unit selectors, the chosen series ID is written only after Hide completes
            // and no assets are loaded, so every selection leaves the panel.
            seriesSelectionUI.OnSelection((string seriesID) =>
            {
                seriesSelectionUI.Hide(() =>
                {
                    ContentTracker.selectedSeriesID = seriesID;
                    contentSelectionSequence.RequestPanel(data.nextPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, seriesSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            seriesSelectionUI.OnCancel(() =>
            {
                seriesSelectionUI.Hide(()=>
                {
                    ContentTracker.selectedSeriesID = null;
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    contentSelectionSequence.SetPanelPageNumber(pageID, seriesSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            seriesSelectionUI.Populate();
            seriesSelectionUI.Show();
            // Restores the page saved under pageID the last time this panel was left.
            seriesSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);
            // Yields once per frame; any state other than Running ends the loop.
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        
        public override void SetData(ActivityData data)
        {
            this.data = (SeriesSelectorData)data;
        }
    }

}
