/*
 * Runs a module-selection step whose list is filled without a series ID. Initialise validates the
 * data, finds the ContentSelectionSequence and keys the saved page number by panel type name. Run
 * populates and shows the ModuleSelectionUI, restores its page and registers callbacks. Selection
 * records the unit ID and loads the chosen assets, continuing to the next panel only when the unit
 * was downloaded when picked. Back and cancel return to the previous panel and clear the unit ID.
 * Each exit saves the page number and sets Done, so Run's wait ends.
 */
using System.Threading.Tasks;
using System;
using Mibeza.Activities;
using Mibeza.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza 
{
	public class ModuleFlatSelectorHandler : ActivityHandler 
	{
        public ModuleFlatSelectorData data;
        [SerializeField] private Button backButton;
        ContentSelectionSequence contentSelectionSequence;
        string pageID = "";
		public override void Initialise()
		{
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "ModuleFlatSelectorData");
                return;
            }
            contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            pageID = data.panelType.ToString();
            SetState(ActivityState.Initialised);
		}

        public async override void Run()
		{
			SetState (ActivityState.Running);
            
            ModuleSelectionUI modulesSelectionUI = GetComponent<ModuleSelectionUI>();

            if (backButton)
            {
                // With no previous panel, the back button is hidden instead of wired. The cancel
                // callback below has no such check and still requests previousPanel.
                if(data.previousPanel != PanelType.None)
                {
                    backButton.onClick.AddListener(() =>
                    {
                        modulesSelectionUI.Hide(() =>
                        {
                            contentSelectionSequence.RequestPanel(data.previousPanel);
                            contentSelectionSequence.SetPanelPageNumber(pageID, modulesSelectionUI.CurrentPageNumber);
                            // The unit ID is cleared after the panel request, but in the same
                            // callback and before Done is set.
                            ContentTracker.selectedUnitID = null;
                            SetState(ActivityState.Done);
                        });
                    });
                }
                else
                {
                    backButton.gameObject.SetActive(false);
                }
            }
            modulesSelectionUI.OnSelection((DownloadableSelection result) =>
            {
                ContentTracker.selectedUnitID = result.selectedUnit.ID;
                // Read before the asset load, so a unit that was not yet downloaded keeps this
                // panel open after loading.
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
                    contentSelectionSequence.SetPanelPageNumber(pageID, modulesSelectionUI.CurrentPageNumber);
                    ContentTracker.selectedUnitID = null;
                    SetState(ActivityState.Done);
                });
            });
            modulesSelectionUI.Populate();
            modulesSelectionUI.Show();
            // Restores the page saved under pageID the last time this panel was left.
            modulesSelectionUI.CurrentPageNumber = contentSelectionSequence.GetPanelPageNumber(pageID);
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
		}
        public override void SetData(ActivityData data)
        {
            this.data = (ModuleFlatSelectorData)data;
        }
    }

    
}
