using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Mibeza;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shows one assessment's result: title, feedback, grade chip, feedback pages, and for some
/// assessment types a button that swaps to a transcript view.
/// </summary>
public class DynamicAnalysisPanel : MonoBehaviour
{
    [Header("Main panel objects"), SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI primaryText;
    [SerializeField] private TextMeshProUGUI gradeText;
    [SerializeField] private Image icon;
    [SerializeField] private List<PageWithColumns> pages = new();
    [SerializeField] private Pagination pagination;
    [SerializeField] private Transform unusedPagesHolder;
    [SerializeField] private CanvasGroup mainPanelCanvasGroup;

    [Header("Grade objects"), SerializeField] private Image gradeChipFill;
    [SerializeField] private Image gradeChipParent;
    [SerializeField] private DynamicAnalysisButtonUIConfig[] gradeConfigs;
    [SerializeField] private List<AssessmentUIConfig> assessmentUIConfigs = new();

    [Header("Extra panels objects"), SerializeField] private CanvasGroup extraPanelCanvasGroup;
    [SerializeField] private Transform extraPanelHolder;
    [SerializeField] private Button extraPanelButton;
    [SerializeField] private GameObject transcriptPanel;
    private Assessment assessment;

    private DynamicAnalyticsSequence sequence;

    private const string RESULTS_ILOC = "analytics/result";
    private const string TRANSCRIPT_ILOC = "analytics/transcript";

    /// <summary>
    /// Call once per panel instance, because each call adds another click listener to the extra
    /// panel button. The main panel starts fully visible and the extra panel hidden.
    /// </summary>
    public void SetupPanel(Assessment assessment, DynamicAnalyticsSequence sequence)
    {
        this.assessment = assessment;
        this.sequence = sequence;
        
        title.text = assessment.title;
        primaryText.text = assessment.feedback;
        
        SetupGradeUI();
        ConfigExtraPanel();

        mainPanelCanvasGroup.alpha = 1f;
        extraPanelCanvasGroup.alpha = 0f;

        // Page pruning waits for layout, so SetupPanel returns before pagination is set up.
        StartCoroutine(DelayedTextPagesSetup());
    }

    private IEnumerator DelayedTextPagesSetup()
    {
        //wait a frame to allow dynamically flowing text to update their layout properly
        yield return null;

        //force a mesh update for the main body text to set the correct size values
        primaryText.ForceMeshUpdate();

        //Go through each page and its columns. If a page/slide has no text in all its columns, 0 characterCount then there is no need to include it
        foreach (var page in pages)
        {
            // A page stays only if at least one non-null column renders a character. A page with
            // no columns, or with only null columns, is removed.
            bool isValid = false;
            foreach (TextMeshProUGUI textColumn in page.textColumns)
            {
                if (textColumn == null)
                    continue;
                
                //force update the textmeshpro so that we can check its updated character count
                textColumn.ForceMeshUpdate();
                //if we have at least 1 character its determined that its not an empty column
                if (textColumn.textInfo.characterCount > 0)
                {
                    isValid = true;
                    break;
                }
            }

            //if the page is not valid we want to remove it, we do this by deactivating it and moving it onto the unused pages transform
            if (!isValid)
            {
                page.pageObject.SetActive(false);
                // Moving a removed page under the holder takes it out of the pagination's
                // hierarchy, so Setup below only sees the pages that were kept.
                page.pageObject.transform.SetParent(unusedPagesHolder);
            }
        }
        
        //since the unused pages holder may be set as active in unity at the start, deactivate it to prevent any rendering
        unusedPagesHolder.gameObject.SetActive(false);
        
        // Must run after pruning so the page count excludes empty pages.
        pagination.Setup();
    }
    
    private void SetupGradeUI()
    {
        // The grade string must match a Grade member name exactly. If it doesn't, the chip and
        // grade text are hidden and the icon is left unchanged.
        if (!Enum.TryParse(assessment.gradeType, out Grade grade))
        {
            BSLogger.Log("Failed to parse grade: " + assessment.gradeType, BSLogger.LogClassification.Error);
            
            gradeChipParent.gameObject.SetActive(false);
            gradeText.gameObject.SetActive(false);
            
            return;
        }

        // If no config matches the type, the icon gets a null sprite. Where several match, the
        // first one wins.
        icon.sprite = assessmentUIConfigs.Find(config => config.type == assessment.type)?.icon;

        DynamicAnalysisButtonUIConfig config = GetGradeConfig(grade);

        // A parsed grade with no matching config hides the chip, just as a parse failure does.
        if (config != null)
        {
            gradeChipParent.gameObject.SetActive(true);
            gradeText.gameObject.SetActive(true);

            gradeChipFill.color = config.chipColour;
            // sizeDelta takes the config's length directly, so each grade's fill width is fixed in
            // its config rather than computed from a score.
            gradeChipFill.rectTransform.sizeDelta = config.chipFillLength;
            gradeChipFill.rectTransform.anchoredPosition = new Vector2(3, 3); //3 is magic padding number applied to the chip fill to give the look of a border around the edge
            gradeText.text = Localisation.GetRawText(RESULTS_ILOC, true) + ": " +  assessment.gradeText;
        }
        else
        {
            gradeChipParent.gameObject.SetActive(false);
            gradeText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the first config whose grade matches, or null if none matches.
    /// </summary>
    private DynamicAnalysisButtonUIConfig GetGradeConfig(Grade grade)
    {
        foreach (DynamicAnalysisButtonUIConfig config in gradeConfigs)
        {
            if (config.grade == grade)
            {
                return config;
            }
        }
        return null;
    }

    private void ConfigExtraPanel()
    {
        // Only LLM and Fillers assessments get the transcript button. Every other type hides it.
        switch (assessment.type)
        {
            case AssessmentType.LLM:
                SetupTranscriptPanel();
                break;
            
            case AssessmentType.Fillers:
               SetupTranscriptPanel();
               break;
            
            default:
                extraPanelButton.gameObject.SetActive(false);
                break;
        }
    }

    private void SetupTranscriptPanel()
    {
        extraPanelButton.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText(TRANSCRIPT_ILOC, true);

        extraPanelButton.gameObject.SetActive(true);
        extraPanelButton.onClick.AddListener(() => { OpenTranscriptPanel(); });
    }

    /// <summary>
    /// Both fades take 0.1 s. onComplete runs only after the tween finishes.
    /// </summary>
    private void ShowCanvas(CanvasGroup canvasGroup, UnityAction onComplete = null)
    {
        canvasGroup.DOFade(1, 0.1f).OnComplete(() => { onComplete?.Invoke(); });
    }

    private void HideCanvas(CanvasGroup canvasGroup, UnityAction onComplete = null)
    {
        canvasGroup.DOFade(0, 0.1f).OnComplete(() => { onComplete?.Invoke(); });
    }

    private void DestroyExtraPanels()
    {
        // Destroy is deferred to the end of the frame, so removing children while iterating here
        // does not break the loop.
        foreach (Transform child in extraPanelHolder)
        {
            Destroy(child.gameObject);
        }
    }

    private void OpenTranscriptPanel()
    {   
        // The transcript always comes from the first report section, whatever this panel's
        // assessment is. An empty sections list throws here.
        Instantiate(transcriptPanel, extraPanelHolder).GetComponent<ReportTranscriptPanelUI>().DisplayPanel(ReportManager.Instance.report.sections[0].transcript,
            //Binding the action for the back button, move back to summary (and clean up extra panel holder , like ; transcript)
            () =>
            {
                // Order on back: fade out the transcript, fade in the summary, then re-enable the
                // close button and destroy the transcript. The panel is destroyed only after it is
                // fully hidden.
                HideCanvas(extraPanelCanvasGroup, () => { ShowCanvas(mainPanelCanvasGroup, () => { sequence.ChangeCloseAnalyticsButtonState(true); DestroyExtraPanels(); }); });
            });

        // The close button is disabled once the summary has faded out, so analytics can't be
        // closed while the transcript is showing.
        HideCanvas(mainPanelCanvasGroup, () => { sequence.ChangeCloseAnalyticsButtonState(false); ShowCanvas(extraPanelCanvasGroup); });
    }

    [System.Serializable]
    public class PageWithColumns
    {
        public GameObject pageObject;
        public List<TextMeshProUGUI> textColumns;
    }
    
    [System.Serializable]
    public class AssessmentUIConfig
    {
        public AssessmentType type;
        public Sprite icon;
    }
}
