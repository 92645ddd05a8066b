/*
 * Shows the collected tips as pages in a paginated dialog, waits for it to close, then sends the
 * conversation back to recording. Each tip becomes one page made from the prefab. Its title comes
 * from a localisation key built from the tip key and the "responseStructure" customisation, and
 * its description is the tip text. With no tips the dialog is skipped and the handler goes
 * straight back to recording. The conversation canvas is shown again before the handler reports
 * Done.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using Mibeza.Activities;
using Mibeza.UI;

namespace Mibeza
{
    public class LLMConversationHelpScreenHandler : ActivityHandler
    {
        public LLMConversationHelpScreenConfig data;
        
        [SerializeField] private GameObject pagePrefab;
        [SerializeField] private Transform pagesContainer;
        [SerializeField] private Button closeButton;
        [SerializeField] private Pagination pagination;
        [SerializeField] private DialogUI dialogUI;
        
        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError(message: "Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);

            data.llmConversationUI.UpdateButtonStates(exit: false, action: false, helpMe: true);

            // Closing hides the dialog, which ends the wait loop further down.
            closeButton?.onClick.AddListener(() =>
            {
                dialogUI.Hide();
            });
            
            // Create new record panels per tip
            if (data.tips != null && data.tips.Count > 0)
            {
                foreach (KeyValuePair<string, string> tip in data.tips)
                {
                    GameObject page = Instantiate(pagePrefab, pagesContainer);
                    // Title and Description children are found by name. A missing child or text
                    // component leaves that field as it is in the prefab.
                    Transform event_name_holder = page.transform.Find(name: "Title");
                    if (event_name_holder != null)
                    {
                        TextMeshProUGUI titleText = event_name_holder.GetComponent<TextMeshProUGUI>();
                        if (titleText != null)
                        {
                            titleText.text = Localisation.GetText(data.TitleLocalisationKey(tip.Key, CustomisationsStorage.GetCurrentCustomisationValue<string>("responseStructure")));
                        }
                    }

                    Transform descriptionHolder = page.transform.Find(name: "Description");
                    if (descriptionHolder != null)
                    {
                        TextMeshProUGUI descriptionText = descriptionHolder.GetComponent<TextMeshProUGUI>();
                        if (descriptionText != null)
                        {
                            descriptionText.text = tip.Value;
                        }
                    }
                }
                
                // Pagination is set up only after every page has been instantiated.
                pagination.Setup();

                dialogUI.Show();

                // The handler polls each frame and continues only once the dialog is no longer
                // visible.
                while (dialogUI.Visible)
                {
                    await Task.Yield();
                }
            }
            
            // Go back to record panel
            LLMConversationSequence conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();

            // Unlike the other handlers, this one checks for a missing sequence and simply skips
            // the record request.
            if (conversationSequence != null)
            {
                conversationSequence.RequestRecord();
            }
            
            data.llmConversationUI.ShowCanvas(onComplete: null, delay: 0.1f);
            
            SetState(ActivityState.Done);
        }

        public override void SetData(ActivityData data)
        {
            this.data = (LLMConversationHelpScreenConfig)data;
        }
    }
}
