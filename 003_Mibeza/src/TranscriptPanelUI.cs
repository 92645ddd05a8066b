/*
 * Analysis panel that shows the session's chat as paged chat bubbles. Init finds the Transcript
 * criteria, and Setup records only the grade, the statistic and the canSpawnChat flag. The chat is
 * built when the object is enabled, by a coroutine that loads a ChatResult through an id held in
 * session state. That coroutine spawns bubbles, waits for layout, packs them into fixed-height
 * pages and hands the pages to Pagination. partialChatObjects tracks what an unfinished build
 * spawned so the next build can discard it. spawnedChat stops rebuilding once a build completes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using static ScoreCriteria;
using Mibeza;
using Mibeza.Utility;

public class TranscriptPanelUI : MonoBehaviour, IAnalysisPanel
{
    [SerializeField] private Button backButton;
    [SerializeField] private TextMeshProUGUI titleText;

    [SerializeField] private Sprite selectedIcon, icon;

    [SerializeField] private Transform holder;
    [SerializeField] private GameObject userMessagePrefab;
    [SerializeField] private GameObject speakerMessagePrefab;
    [SerializeField] private Pagination pagination;

    [SerializeField] private GameObject pagePrefab;

    private bool ready;

    private string stat;

    private GradeType overallScore = GradeType.Unknown;

    private ScoreCriteria scoreCriteria = null;

    /// <summary>
    /// Speaker value that marks a message as the user's, choosing the user prefab and the
    /// display-name substitution.
    /// </summary>
    private const string USER = "user";

    /// <summary>
    /// Set only when Setup finds the criteria ready, and never cleared. It gates the build in
    /// OnEnable.
    /// </summary>
    private bool canSpawnChat;

    private bool spawnedChat = false;

    // Objects spawned by a build that has not finished yet; removed before the next build starts.
    private readonly List<GameObject> partialChatObjects = new List<GameObject>();

    public string Statistic {
        get {
            return stat;
        }
    }

    public GradeType OverallScore {
        get {
            return overallScore;
        }
    }

    public bool Ready {
        get {
            return ready;
        }
    }

    public Sprite Icon {
        get {
            return icon;
        }
    }

    public Sprite SelectedIcon {
        get {
            return selectedIcon;
        }
    }

    GameObject IAnalysisPanel.gameObject {
        get {
            return gameObject;
        }
    }

    private void OnEnable()
    {
        // The build starts only on enable. If Init runs while the object is already enabled, the
        // chat is not built until the next disable and enable.
        if (canSpawnChat && !spawnedChat)
        {
            // The session state named by the criteria's parameters holds the id of the stored chat
            // result.
            StartCoroutine(SetupChatPanel(ScenarioManager.Instance.currentSession.GetState(scoreCriteria.parameters)));
        }
    }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.Transcript);
        Setup(scoreCriteria, analysisUIConfig.ID, panel, analysisData.transcript);
    }

    void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel, string transcript)
    {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/title");

        ready = scoreCriteria != null && scoreCriteria.Completed;

        if (!ready)
        {
            overallScore = GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else
        {
            this.overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            stat = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/stat");

            canSpawnChat = true;
        }
    }

    private IEnumerator SetupChatPanel(string transcriptId)
    {
        // The "as" cast yields null when the stored result is not a ChatResult. Any empty or
        // missing chat exits without touching the holder, and spawnedChat stays false, so the next
        // enable tries again.
        ChatResult rawResult = ResultStorage.GetResultById(transcriptId) as ChatResult;

        if (rawResult == null || rawResult.chat == null || rawResult.chat.Count == 0)
        {
            yield break;
        }

        // Deactivating a GameObject stops its coroutines, so an interrupted build can leave
        // bubbles and pages behind. They are destroyed here before rebuilding.
        foreach (GameObject leftover in partialChatObjects)
        {
            if (leftover != null) Destroy(leftover);
        }
        partialChatObjects.Clear();

        CanvasGroup holderCanvas = this.holder.GetComponent<CanvasGroup>();
        // The holder stays invisible until paging finishes, so the unpaged bubbles never flash on
        // screen.
        holderCanvas.alpha = 0;

        string displayName = UserProfileManager.Instance.userProfile.displayName;

        List<GameObject> instantiatedGOs = new List<GameObject>();
        foreach (TranscriptPart part in rawResult.chat)
        {
            bool isUser = part.speaker == USER;
            GameObject spawnedGO = Instantiate(isUser ? userMessagePrefab : speakerMessagePrefab, holder);
            instantiatedGOs.Add(spawnedGO);
            // Each bubble is tracked for cleanup until the build completes.
            partialChatObjects.Add(spawnedGO);

            string speaker = part.speaker;

            if (isUser && !string.IsNullOrEmpty(displayName))
            {
                speaker = displayName;
            }
            spawnedGO.GetComponent<ChatMessageUI>().SetMessage(speaker, part.transcript);
        }

        // Forced layout gives every bubble its real rect height before the paging loop measures
        // it.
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
                // Pages are tracked as well, so an interrupted build's empty or partly filled
                // pages are also removed.
                partialChatObjects.Add(currentPage);
            }

            bool WillFit(float newHeight)
            {
                // For example, with maxHeight 600, padding 10 top and 10 bottom, spacing 5, 3
                // bubbles already placed and 400 used: 400 + h + 20 + 15 <= 600, so the bubble
                // fits only when h is at most 165.
                return currentHeight + newHeight + topPadding + bottomPadding + currentPageChildCount * spacing <= maxHeight;
            }

            NewPage();

            // Measurements come from the first page and are reused for all pages, which share one
            // prefab.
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

                // Reparenting takes the bubble out of the holder's layout and into the page's
                // vertical layout group.
                go.transform.parent = currentPage.transform;
                currentHeight += height;
                currentPageChildCount++;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(holder.GetComponent<RectTransform>());
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();
        }

        // Pagination is set up only after every page exists, then jumps to the first page.
        pagination.Setup();
        pagination.GotoItem(0);

        spawnedChat = true;
        // Clearing the list after success means a later build can never destroy a finished chat.
        partialChatObjects.Clear();
        holderCanvas.alpha = 1;
    }

    public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage)
    {
        backButton.onClick.AddListener(action);

        TextMeshProUGUI tmpUUI = backButton.GetComponentInChildren<TextMeshProUGUI>();
        // Without a label child, only the listener is added.
        if (!tmpUUI) return;

        if (actAsAHomePage)
        {
            tmpUUI.text = Localisation.GetText("CONTINUE");
        }
        else
        {
            tmpUUI.text = Localisation.GetText("BACK");
        }
    }
}
