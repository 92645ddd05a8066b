/*
 * Renders a Transcript as chat bubbles split across fixed-height pages. DisplayPanel wires the
 * back button, stores the transcript and starts the SetupChatPanel coroutine unless a build has
 * already finished. The coroutine spawns one bubble per transcript part and forces layout so each
 * bubble has a measured height. It then fills pages in order, opening a new page when the next
 * bubble would overflow, and hands the pages to Pagination. The holder stays transparent until
 * paging is done, so the half-built layout is not shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ScoreCriteria;

public class ReportTranscriptPanelUI : MonoBehaviour
{
    [SerializeField] private Button backButton;
    [SerializeField] private GameObject userMessagePrefab;
    [SerializeField] private GameObject speakerMessagePrefab;
    [SerializeField] private Pagination pagination;

    [SerializeField] private GameObject pagePrefab;
    [SerializeField] private Transform holder;

    private Transcript transcript;
    /// <summary>
    /// Set only at the end of the coroutine. PopulatePanel checks it so that a later DisplayPanel
    /// call does not rebuild a finished chat.
    /// </summary>
    private bool spawnedChat = false;

    public void DisplayPanel(Transcript transcript, UnityEngine.Events.UnityAction closeAction)
    {
        // Listeners are added on every call and before the null check, so the back button is wired
        // even when no transcript is given.
        SetCloseAction(closeAction);
        if (transcript == null)
        {
            Debug.LogError("Transcript is null. Cannot initialize panel.");
            ClosePanel();
            return;
        }
        this.transcript = transcript;
        PopulatePanel();
    }

    private IEnumerator SetupChatPanel()
    {
        CanvasGroup holderCanvas = this.holder.GetComponent<CanvasGroup>();
        holderCanvas.alpha = 0;

        string displayName = Mibeza.Utility.Singleton<Mibeza.UserProfileManager>.Instance.userProfile.displayName;

        List<GameObject> instantiatedGOs = new List<GameObject>();
        foreach (var part in transcript.parts)
        {
            // Only a speaker whose name is exactly "user" gets the user bubble prefab. Every other
            // name gets the speaker prefab.
            bool isUser = transcript.GetSpeakerName(part.speakerId) == "user";
            GameObject spawnedGO = Instantiate(isUser ? userMessagePrefab : speakerMessagePrefab, holder);
            instantiatedGOs.Add(spawnedGO);

            string speaker = transcript.GetSpeakerName(part.speakerId);

            // When the profile display name is empty, the raw name "user" is shown.
            if (isUser && !string.IsNullOrEmpty(displayName))
            {
                speaker = displayName;
            }
            spawnedGO.GetComponent<ChatMessageUI>().SetMessage(speaker, part.text);
        }

        // The layout must be rebuilt before measuring. Otherwise rect heights read below would
        // still be the prefab defaults.
        LayoutRebuilder.ForceRebuildLayoutImmediate(holder.GetComponent<RectTransform>());
        Canvas.ForceUpdateCanvases();
        yield return new WaitForEndOfFrame();

        //fixes back buttons not working on some devices
        yield return new WaitForSeconds(0.1f);

        if (instantiatedGOs.Count > 0)
        {
            List<GameObject> pages = new List<GameObject>();
            float currentHeight = 0;
            int currentPageChildCount = 0;
            GameObject currentPage = null;
            float maxHeight = 0;
            float spacing = 0;
            int topPadding = 0;
            int bottomPadding = 0;

            void NewPage()
            {
                currentHeight = 0;
                currentPageChildCount = 0;
                currentPage = Instantiate(pagePrefab, holder);
                pages.Add(currentPage);
            }

            // Counts padding once and spacing once per bubble already on the page. For example,
            // with maxHeight 600, padding 10 top and 10 bottom, spacing 5, 3 bubbles and 400 used,
            // a new bubble fits only if it is at most 165 high.
            bool WillFit(float newHeight)
            {
                return currentHeight + newHeight + topPadding + bottomPadding + currentPageChildCount * spacing <= maxHeight;
            }

            NewPage();

            // Page size and layout settings are read from the first page and reused for every
            // page, since all pages come from the same prefab.
            maxHeight = currentPage.GetComponent<RectTransform>().rect.height;
            VerticalLayoutGroup layoutGroup = currentPage.GetComponent<VerticalLayoutGroup>();
            spacing = layoutGroup.spacing;
            topPadding = layoutGroup.padding.top;
            bottomPadding = layoutGroup.padding.bottom;

            foreach (var go in instantiatedGOs)
            {
                float height = go.GetComponent<RectTransform>().rect.height;
                //check if message is going to fit in the current page, if not, create a new one
                if (!WillFit(height))
                {
                    NewPage();
                }

                // Reparenting moves the bubble from the holder into the page's vertical layout.
                go.transform.parent = currentPage.transform;
                currentHeight += height;
                currentPageChildCount++;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(holder.GetComponent<RectTransform>());
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();
        }

        // Pagination is set up only after the pages exist, then shows the first one.
        pagination.Setup();
        pagination.GotoItem(0);

        spawnedChat = true;
        holderCanvas.alpha = 1;
    }

    void PopulatePanel()
    {
        if (!spawnedChat)
        {
            StartCoroutine(SetupChatPanel());
        }
    }

    private void ClosePanel()
    {
    }

    private void SetCloseAction(UnityEngine.Events.UnityAction action)
    {
        backButton.onClick.AddListener(action);
        backButton.onClick.AddListener(ClosePanel);
    }
}
