/*
 * Runs the module-selection step for one series. Initialise requires a series ID, finds the
 * ContentSelectionSequence and builds a page key from the panel type and series. Run populates the
 * ModuleSelectionUI with that series, shows it, restores the saved page and registers callbacks.
 * Selection records the unit ID and loads the chosen assets, going to the next panel only for a
 * unit already downloaded when picked. Back and cancel return to the previous panel and clear the
 * unit ID. Every exit saves the page number and sets Done, ending Run's per-frame wait.
 */
using System.Threading.Tasks;
using System;
using Mibeza.Activities;
using Mibeza.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza 
{
	public class ModuleSelectorHandler : ActivityHandler 
	{
        public ModuleSelectorData data;
        [SerializeField] private Button backButton;
        ContentSelectionSequence contentSelectionSequence;
        string pageID = "";

		public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "ModuleSelectorData");
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            // Appending the series ID gives each series its own saved page; for example, panel
            // type Modules with series "s1" gives the key "Moduless1".
            pageID =  data.panelType.ToString() + data.seriesID;
            SetState(ActivityState.Initialised);
		}

        public async override void Run()
		{
			SetState (ActivityState.Running);
            
            ModuleSelectionUI modulesSelectionUI = GetComponent<ModuleSelectionUI>();

            if (backButton)
            {
                backButton.onClick.AddListener(() =>
                {
                    modulesSelectionUI.Hide(() =>
                    {
                        contentSelectionSequence.RequestPanel(data.previousPanel);
                        ContentTracker.selectedUnitID = null;
                        contentSelectionSequence.SetPanelPageNumber(pageID, modulesSelectionUI.CurrentPageNumber);
                        SetState(ActivityState.Done);
                    });
                });
            }
            modulesSelectionUI.OnSelection((DownloadableSelection result) =>
            {
                ContentTracker.selectedUnitID = result.selectedUnit.ID;
                // Checked before loading starts; if false, the load callback leaves the UI shown
                // and the state Running.
                bool launchable = result.selectedUnit.isDownloaded();
                contentSelectionSequence.HandleScenarioAssetsLoad(result.downloadable, () =>
                {
                    if (launchable)
                    {
                        modulesSelectionUI.Hide(() =>
                        {
                            contentSelectionSequence.RequestPanel(data.nextPanel);
                            contentSelectionSequence.SetPanelPageNumber(pageID, modulesSelectionUI.CurrentPageNumber);
                            SetState(ActivityState.Done);
                        });
                    }
                });
            });
            modulesSelectionUI.OnCancel(() =>
            {
                modulesSelectionUI.Hide(()=>
                {
                    contentSelectionSequence.RequestPanel(data.previousPanel);
                    ContentTracker.selectedUnitID = null;
                    contentSelectionSequence.SetPanelPageNumber(pageID, modulesSelectionUI.CurrentPageNumber);
                    SetState(ActivityState.Done);
                });
            });
            modulesSelectionUI.Populate(data.seriesID);
            modulesSelectionUI.Show();
            // Set after Show, restoring the page stored under this series' key.
            modulesSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        
        public override void SetData(ActivityData data)
        {
            this.data = (ModuleSelectorData)data;
        }
    }

    
}
