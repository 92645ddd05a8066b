/*
 * Shows the hand movement intensity result as one analysis panel. Init takes the
 * HandMovementIntensity criterion from the UI config, and Setup sets the title and, when the panel
 * is ready, a localised grade title, description and grade. Ready means the criterion exists and
 * either uses a test value or is completed; if it is not ready, the score text is blanked, the
 * grade is Unknown and the statistic holds the helper's error text.
 */
using UnityEngine;
using Mibeza;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class HandMovementPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI handGradeScoreText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;
    public Button backButton;
    private bool ready;
    public Sprite icon;
    public Sprite selectedicon;
    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private string stat;

    public bool Ready { get { return ready; } }
    public Sprite Icon { get { return icon; } }
    public Sprite SelectedIcon { get { return selectedicon; } }
    GameObject IAnalysisPanel.gameObject { get { return gameObject; } }
    public ScoreCriteria.GradeType OverallScore { get { return overallScore; } }
    public string Statistic { get { return stat; } }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.HandMovementIntensity);

        Setup(analysisUIConfig.ID, panel, scoreCriteria);
    }

    private void Setup(string id, AnalysisPanel panel, ScoreCriteria scoreCriteria)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");

        ready = scoreCriteria != null && (scoreCriteria.UseTestValue || scoreCriteria.Completed);

        if (!ready)
        {
            handGradeScoreText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else
        {
            // CalculatedGrade indexes gradeTypesInOrder and selects the localisation keys below;
            // grade 2, for example, reads handGradeTitle2 and handGrade2.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];


            string panelPropertyID = $"{id}/analysis/{panel.GetId()}/";

            handGradeScoreText.text = Localisation.GetText($"{panelPropertyID}handGradeTitle{scoreCriteria.CalculatedGrade}");
            descriptionText.text = $"{Localisation.GetText($"{panelPropertyID}handGrade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{panelPropertyID}generic")}";
            // The statistic is the localised grade title rather than a number.
            stat = handGradeScoreText.text;
        }
    }

    /// <summary>
    /// Adds the action as a back-button listener, then sets the label to CONTINUE for a home-page
    /// panel or BACK otherwise, if the button has a text child.
    /// </summary>
    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        backButton.onClick.AddListener(action);

        var backText = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!backText)
            return;

        if (actAsAHomePage)
            backText.text = Localisation.GetText("CONTINUE");
        else
            backText.text = Localisation.GetText("BACK");
    }
}
