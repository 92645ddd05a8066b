/*
 * Builds the analysis review dialog. When run, it reads the current analysis data and UI config
 * from the performance analysis manager. It then creates one hidden panel for each configured type
 * that is enabled, and gives each panel a button on a review page grouped by page ID. Clicking a
 * button logs a view event and swaps the home panel for that panel, and each panel's close action
 * swaps back. panelsCount records how many panels were built, so the dialog can shrink to a
 * no-panels message; after the user makes a selection it waits briefly and hides itself.
 */
using UnityEngine;
using Mibeza.UI;
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using TMPro;
using DG.Tweening;
using static Mibeza.ReportingEvents;
using Newtonsoft.Json;
using UnityEngine.Events;

public class GenericAdvancedAnalysisUI : DialogUI
{
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public Transform panelsHolder;
    public Transform pagesHolder;
    public GameObject pagePrefab;
    public GameObject buttonPrefab;
    public GameObject homePanel;
    public Pagination pagination;


    /// <summary>
    /// Passed unchanged to every button's Setup, together with the chip fill lengths below.
    /// </summary>
    public Color[] gradeColors;
    public Vector2[] gradeChipFillLengths;

    /// <summary>
    /// Searched in order by InstantiatePanel; the first prefab carrying the requested component
    /// type is the one cloned.
    /// </summary>
    public GameObject[] panelPrefabs;

    /// <summary>
    /// Filled in RunCR from the performance analysis manager; its analysisPanels list decides which
    /// panels get built and in what order.
    /// </summary>
    [ReadOnly]
    public AnalysisUIConfig analysisUIConfig;

    /// <summary>
    /// Pages created by CreatePanelButton. Several pages may share one page ID once a page already
    /// holds maxButtonsPerPage buttons.
    /// </summary>
    private List<AnalysisReviewPageUI> analysisReviewPages;
    private const int maxButtonsPerPage = 6;
    private AnalysisData analysisData;

    /// <summary>
    /// Counts only panels that were actually instantiated; config entries that are disabled,
    /// unhandled or lack a matching prefab are not counted.
    /// </summary>
    private int panelsCount;
    private const string NO_PANELS_HEADER = "dialog/analysis/noPanels/header";
    private const string NO_PANELS_TEXT = "dialog/analysis/noPanels/text";

    /// <summary>
    /// Order matters here: panels are built before pagination is set up, and the zero-panel check
    /// must follow SetupPanelsAndButtons because only that method increments panelsCount.
    /// </summary>
    public override IEnumerator RunCR()
    {
        analysisData = PerformanceAnalysisManager.Instance.AnalysisData;
        analysisUIConfig = PerformanceAnalysisManager.Instance.currentAnalysisUIConfig;

        // Starts a coroutine that waits 0.5 s, then hides every child of panelsHolder and shows
        // the home panel at full alpha without a fade; by then the panels built below already sit
        // under panelsHolder.
        ChangeToHomeState(false);

        titleText.text = Localisation.GetText($"{analysisData.identifiable.ID}/analysisMain/header");
        descriptionText.text = Localisation.GetText($"{analysisData.identifiable.ID}/analysisMain/text");

        panelsCount = 0;
        SetupPanelsAndButtons();
        pagination.Setup();

        // With no panels the dialog is shrunk, and the per-analysis header and text set above are
        // replaced by the generic no-panels texts.
        if (panelsCount == 0)
        {
            ReduceUIHeight();

            titleText.text = Localisation.GetText(NO_PANELS_HEADER);
            descriptionText.text = Localisation.GetText(NO_PANELS_TEXT);
        }

        visible = true;
        ForceRefreshUIWindow();

        // Once the selection completes, a 0.3 s pause runs before the dialog hides.
        yield return WaitForUserSelectionCR();
        yield return new WaitForSeconds(0.3f);
        yield return HideCR();
    }

    private void SetupPanelsAndButtons()
    {
        // A new list on each call; CreatePanelButton only looks up pages held in this list.
        analysisReviewPages = new List<AnalysisReviewPageUI>();

        foreach (AnalysisPanel analysisPanel in analysisUIConfig.analysisPanels)
        {
            IAnalysisPanel instancePanel = null;

            // Each case instantiates its panel only if AnalysisPanelsHelper reports that type as
            // enabled; otherwise instancePanel stays null and the entry is skipped.
            switch (analysisPanel.type)
            {
                case AnalysisPanelType.BodyLanguage:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.BodyLanguage))
                    {
                        instancePanel = InstantiatePanel<BodyLanguagePanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.EyeContact:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.EyeContact))
                        instancePanel = InstantiatePanel<EyeContactPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.PhraseDetection:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.PhraseDetection))
                        instancePanel = InstantiatePanel<PhraseDetectionPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.NameUse:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.NameUse))
                        instancePanel = InstantiatePanel<NameUsePanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.Articulation:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.Articulation))
                        instancePanel = InstantiatePanel<ArticulationPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.FillerWords:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.FillerWords))
                        instancePanel = InstantiatePanel<FillerWordsPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.Emotion:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.Emotion))
                        Debug.LogError("Not implemented yet");
                    break;
                case AnalysisPanelType.PowerPose:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.PowerPose))
                        instancePanel = InstantiatePanel<PowerPoseDetectionPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.HeadMovement:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.HeadMovement))
                        instancePanel = InstantiatePanel<HeadMovementPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.HandMovement:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.HandMovement))
                        instancePanel = InstantiatePanel<HandMovementPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.ResponseDuration:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.ResponseDuration))
                        instancePanel = InstantiatePanel<ResponseDurationPanelUI>(panelsHolder);
                    break;
                case AnalysisPanelType.PitchIntonation:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.PitchIntonation))
                    {
                        instancePanel = InstantiatePanel<PitchIntonationPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.GroupEyeContact:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.GroupEyeContact))
                    {
                        instancePanel = InstantiatePanel<GroupEyeContactPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.MicrophoneVolumeAverage:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.MicrophoneVolumeAverage))
                    {
                        instancePanel = InstantiatePanel<MicrophoneVolumeAveragePanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.LLMFeedback:
                    // LLM-based panels also need the current scenario to have LLM available and
                    // its request data to allow LLM use; the same three-part check guards each LLM
                    // case below.
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.LLMFeedback) && ScenarioManager.Instance.CurrentScenario.llmAvailable && ScenarioManager.Instance.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        instancePanel = InstantiatePanel<LLMFeedbackPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.WordCount:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.WordCount))
                    {
                        instancePanel = InstantiatePanel<WordCountPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.LLMModelAnswer:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.LLMModelAnswer) && ScenarioManager.Instance.CurrentScenario.llmAvailable && ScenarioManager.Instance.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        instancePanel = InstantiatePanel<LLMModelAnswerPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.MultipleBucketsAnalysis:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.MultipleBucketsAnalysis))
                    {
                        instancePanel = InstantiatePanel<MultipleBucketsAnalysisPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.StateScore:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.StateScore))
                    {
                        instancePanel = InstantiatePanel<StateScorePanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.LLMBreakdownCAR:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.LLMBreakdownCAR) && ScenarioManager.Instance.CurrentScenario.llmAvailable && ScenarioManager.Instance.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        instancePanel = InstantiatePanel<LLMBreakdownCARPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.LLMBreakdownSTAR:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.LLMBreakdownSTAR) && ScenarioManager.Instance.CurrentScenario.llmAvailable && ScenarioManager.Instance.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        instancePanel = InstantiatePanel<LLMBreakdownSTARPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.StateWordCloud:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.StateWordCloud))
                    {
                        instancePanel = InstantiatePanel<StateWordCloudPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.LLMChatAnalysis:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.LLMChatAnalysis) && ScenarioManager.Instance.CurrentScenario.llmAvailable && ScenarioManager.Instance.CurrentScenario.llmRequestsData.canUseLLM)
                    {
                        instancePanel = InstantiatePanel<LLMChatAnalysisPanelUI>(panelsHolder);
                    }
                    break;
                case AnalysisPanelType.Transcript:
                    if (AnalysisPanelsHelper.IsPanelEnabled(AnalysisPanelType.Transcript))
                    {
                        instancePanel = InstantiatePanel<TranscriptPanelUI>(panelsHolder);
                    }
                    break;
                // Types with no case here are logged and skipped.
                default:
                    Debug.LogError($"No UI available for this type of analysis: {analysisPanel.type}");
                    break;
            }

            // A null here means the type was disabled, unhandled, or no prefab carried the
            // component.
            if (instancePanel != null)
            {
                panelsCount++;

                // Init runs before the button is created because the button is built from Ready,
                // which the panels set inside Init.
                instancePanel.Init(analysisData, analysisPanel, analysisUIConfig);
                // Back on any panel returns to the home panel with a fade; passing false labels
                // the back button BACK in the panels that read this flag.
                instancePanel.SetCloseAction(() => { ChangeToHomeState(); }, false);
                instancePanel.gameObject.GetComponent<UIWindow>()?.SetupUIElements();

                CreatePanelButton(analysisPanel, instancePanel, instancePanel.Ready, instancePanel.Icon);
            }
        }

        // Grid layouts are refreshed once, after every button exists, so each page lays out its
        // final button count.
        foreach (var page in analysisReviewPages)
        {
            page.UpdateGridLayout();
        }
    }

    /// <summary>
    /// Posts a Clicked reporting event named analysis_viewed whose payload is a JSON-serialized
    /// ClickedEvent carrying the panel ID and a null context.
    /// </summary>
    private void AnalysisViewedEvent(string panelID)
    {
        ReportingManager.Handler.PostEvent(Verbs.Clicked, "analysis_viewed",
        JsonConvert.SerializeObject(new ClickedEvent
        {
            id = panelID,
            context = null
        }));
    }

    /// <summary>
    /// Places the button on the first page in analysisReviewPages whose ID matches panel.pageID and
    /// holds fewer than six buttons, or creates a new page otherwise. For example, eight panels
    /// sharing one page ID give one page with six buttons and a second page with two.
    /// </summary>
    private void CreatePanelButton(AnalysisPanel panel, IAnalysisPanel panelInstance, bool enabled, Sprite icon)
    {
        Transform parentPage;

        AnalysisReviewPageUI currentPage = analysisReviewPages.Find(page => page.ID == panel.pageID && (page.buttonsHolder.childCount < maxButtonsPerPage));

        if (currentPage)
        {
            parentPage = currentPage.buttonsHolder;
        }
        else
        {
            // A new page gets its title key from the analysis ID and the page ID.
            AnalysisReviewPageUI createdPage = Instantiate(pagePrefab.gameObject, pagesHolder).GetComponent<AnalysisReviewPageUI>();
            createdPage.SetupPage(panel.pageID, $"{analysisData.identifiable.ID}/analysisMain/page/{panel.pageID}");
            analysisReviewPages.Add(createdPage);
            parentPage = createdPage.buttonsHolder;
        }

        AnalysisButton analysisButtonUI = Instantiate(buttonPrefab.gameObject, parentPage).GetComponent<AnalysisButton>();
        analysisButtonUI.Setup(panelInstance, panel, analysisData, gradeColors, gradeChipFillLengths);

        // The GameObject is captured once, so the click listener activates this exact panel
        // instance.
        var panelGO = panelInstance.gameObject;
        analysisButtonUI.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() =>
        {
            AnalysisViewedEvent(panel.GetId());
            StartCoroutine(ChangeVisiblePanel(panelGO));
        });

        // Resolves criterion IDs through the manager's current config, dropping any ID that finds
        // no criterion.
        List<ScoreCriteria> ConvertScoreCriteriaStringsToScoreCriterias(string[] scoreCriteriaIDs)
        {
            List<ScoreCriteria> scoreCriteras = new List<ScoreCriteria>();
            for (int i = 0; i < scoreCriteriaIDs.Length; ++i)
            {
                ScoreCriteria criteria = PerformanceAnalysisManager.Instance.currentAnalysisUIConfig.GetScoreCriteriaByID(scoreCriteriaIDs[i]);
                if (criteria != null)
                {
                    scoreCriteras.Add(criteria);
                }
            }
            return scoreCriteras;
        }

        // Only panels that report UsesWebResponse get criterion status handling; the interface
        // default returns false.
        if (panelInstance.UsesWebResponse())
        {
            List<ScoreCriteria> usingScoreCriterias = ConvertScoreCriteriaStringsToScoreCriterias(panel.usingScoreCriterias);

            bool hasFailedCriteria = false;

            // The first criterion that is Failed or Completed decides the button state and stops
            // the loop, while other statuses are passed over. For the statuses Pending, Completed,
            // Failed, the button is marked complete and the later failure is never checked.
            for (int i = 0; i < usingScoreCriterias.Count; ++i)
            {
                var criteria = usingScoreCriterias[i];
                if (criteria.completionStatus == ScoreCriteria.Status.Failed)
                {
                    analysisButtonUI.OnScoreCriteriaFailed();
                    hasFailedCriteria = true;
                    break;
                }
                else if (criteria.completionStatus == ScoreCriteria.Status.Completed)
                {
                    analysisButtonUI.OnScoreCriteriaComplete();
                    hasFailedCriteria = false;
                    break;
                }
            }

            // The spinner shows while the panel is not ready, unless a failed criterion was found;
            // a completed criterion alone does not stop it.
            if (!panelInstance.Ready && !hasFailedCriteria)
                analysisButtonUI.DisplaySpinner(true);
        }
    }

    /// <summary>
    /// Clones the first prefab in panelPrefabs that has component T, parented without keeping world
    /// position, and returns it inactive so it stays hidden until selected. If no prefab matches,
    /// it logs an error and returns null.
    /// </summary>
    private T InstantiatePanel<T>(Transform parent) where T : class
    {
        foreach (GameObject panelPrefab in panelPrefabs)
        {
            if (panelPrefab.GetComponent<T>() != null)
            {
                GameObject createdPanel = Instantiate(panelPrefab, parent, false);
                createdPanel.SetActive(false);
                return createdPanel.GetComponent<T>();
            }
        }
        Debug.LogError($"Could not find a panel in the panelPrefabs with the component {typeof(T)}");
        return null;
    }


    /// <summary>
    /// Waits 0.3 s, then swaps the home panel for the chosen panel and fades the panel in.
    /// </summary>
    public IEnumerator ChangeVisiblePanel(GameObject panelGameObject)
    {
        yield return new WaitForSeconds(0.3f);
        homePanel.gameObject.SetActive(false);
        panelGameObject.SetActive(true);

        StartCoroutine(FadeIn(panelGameObject));
    }

    public void ChangeToHomeState(bool fadeIn = true)
    {
        StartCoroutine(ShowHomePanel(fadeIn));
    }

    /// <summary>
    /// Waits 0.5 s and deactivates every child of panelsHolder, then shows the home panel either
    /// with a fade or directly at full alpha. The home panel needs a CanvasGroup in both branches.
    /// </summary>
    private IEnumerator ShowHomePanel(bool fadeInHome)
    {
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < panelsHolder.transform.childCount; i++)
        {
            panelsHolder.transform.GetChild(i).gameObject.SetActive(false);
        }
        homePanel.SetActive(true);

        if (fadeInHome)
        {
            StartCoroutine(FadeIn(homePanel));
        }
        else
        {
            homePanel.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    /// <summary>
    /// Passes index 0 to the inherited ButtonClicked.
    /// </summary>
    public void AssignContinueState()
    {
        ButtonClicked(0);
    }

    /// <summary>
    /// Sets alpha to 0, then tweens it to 1 over 0.5 s with DOTween; the wait matches the tween
    /// length. obj must carry a CanvasGroup.
    /// </summary>
    private IEnumerator FadeIn(GameObject obj)
    {
        obj.GetComponent<CanvasGroup>().alpha = 0;
        obj.GetComponent<CanvasGroup>().DOFade(1, 0.5f);

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Used when no panels exist. It finds the child named HomePanel and lets that panel's vertical
    /// layout control child heights, then sets this dialog's RectTransform height to 200 and keeps
    /// its width. A missing object or layout is logged, and the resize still runs.
    /// </summary>
    private void ReduceUIHeight()
    {
        GameObject homePanel = Mibeza.Utility.Scenegraph.Find(gameObject, "HomePanel");
        if (homePanel != null)
        {
            UnityEngine.UI.VerticalLayoutGroup verticalLayout = homePanel.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
            if (verticalLayout != null)
            {
                verticalLayout.childControlHeight = true;
            }
            else
            {
                Debug.LogError("VerticalLayoutGroup component not found on HomePanel.");
            }
        }
        else
        {
            Debug.LogError("HomePanel not found.");
        }

        float newHeight = 200;
        RectTransform rt = GetComponent<RectTransform>();
        Vector2 sizeDelta = rt.sizeDelta;
        sizeDelta.y = newHeight;
        rt.sizeDelta = sizeDelta;
    }
}
