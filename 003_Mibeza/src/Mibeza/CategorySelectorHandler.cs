/*
 * Shows the category picker and hands the chosen category to the content selection sequence. In
 * class mode, Run first fetches class assignments once, tracked by ContentTracker.courseRetrieved,
 * before populating the picker. A refresh button, visible only in class mode, repeats that fetch,
 * and a pincode button opens the pincode panel. Run then yields until selection sets the state to
 * Done.
 */
using Mibeza.Activities;
using Mibeza.Content;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class CategorySelectorHandler : ActivityHandler
    {
        public CategorySelectorData data;

        [SerializeField]
        private Button refreshButton;
        
        [SerializeField]
        private Button pincodeButton;
        
        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);

            // The fetch happens only in class mode and only until courseRetrieved has been set by
            // RefreshAssignmentsContent.
            if (!Content.ContentTracker.courseRetrieved && Content.ContentTracker.UserContentMode == Content.ContentTracker.Mode.Class)
            {
                await RefreshAssignmentsContent();
            }
            
            var categorySelectionUI = GetComponent<CategorySelectionUI>();
            
            if(refreshButton != null)
            {
                refreshButton.gameObject.SetActive(Content.ContentTracker.UserContentMode == Content.ContentTracker.Mode.Class);
                // The listener starts the refresh without awaiting it; the loading screen covers
                // the wait.
                refreshButton.onClick.AddListener(()=>{RefreshAssignmentsContent();});
            }
            
            if (pincodeButton != null)
            {
                pincodeButton.gameObject.SetActive(true);
                pincodeButton.onClick.AddListener(() =>
                {
                    FindObjectOfType<ApplicationUI>().OpenPanel(ApplicationUI.PanelType.Pincode);
                });
            }
            // After the picker finishes hiding, the sequence is asked for the category's panel and
            // the step ends.
            categorySelectionUI.OnSelection(category =>
            {
                categorySelectionUI.Hide(() =>
                {
                    FindObjectOfType<ContentSelectionSequence>().RequestPanel(category);
                    SetState(ActivityState.Done);
                });
            });

            categorySelectionUI.Populate();
            categorySelectionUI.Show();

            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }
        }

        private async Task RefreshAssignmentsContent()
        {
            var config =  UserProfileManager.Instance.userProfile.userSessionConfig;
            var contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            //We need to show the loading overlay to stop a race condition
            contentSelectionSequence.SetLoadingScreen(true);
            // courseRetrieved is set before Restart, so Run's class-mode check skips the fetch if
            // this handler runs again.
            await AssignmentsAPI.GetClassAssignments(Mibeza.Content.ContentTracker.ClassID);
            Content.ContentTracker.courseRetrieved = true;
            contentSelectionSequence.Restart();
            contentSelectionSequence.SetLoadingScreen(false);
        }

        public override void SetData(ActivityData data)
        {
            this.data = (CategorySelectorData) data;
        }
    }
}
