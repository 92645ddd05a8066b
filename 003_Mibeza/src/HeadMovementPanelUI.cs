/*
 * Shows the head movement result as one analysis panel. Init takes the HeadMovement criterion from
 * the UI config, and Setup sets the title and, when the panel is ready, a localised grade label,
 * description and grade. Ready means the criterion exists and either uses a test value or is
 * completed; if it is not ready, the score text is blanked, the grade is Unknown and the statistic
 * holds the helper's error text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mibeza;
using UnityEngine.Events;

public class HeadMovementPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;
    public Button backButton;
    public Sprite icon;
    public Sprite selectedicon;
    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private bool ready;
    private string stat;

    public ScoreCriteria.GradeType OverallScore { get { return overallScore; } }
    public bool Ready { get { return ready; } }
    public Sprite Icon { get { return icon; } }
    public Sprite SelectedIcon { get { return selectedicon; } }
    GameObject IAnalysisPanel.gameObject { get { return gameObject; } }
    public string Statistic { get { return stat; } }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.HeadMovement);

        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");

        ready = scoreCriteria != null && (scoreCriteria.UseTestValue || scoreCriteria.Completed);

        if (!ready)
        {
            scoreText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else
        {
            // CalculatedGrade is an index into gradeTypesInOrder and also chooses the localisation
            // keys below.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];
            string panelPropertyID = $"{id}/analysis/{panel.GetId()}/";

            // The score shows the headGrade{n} text while the description uses grade{n}, so grade
            // 1 reads headGrade1 and grade1 under the same panel prefix.
            scoreText.text = Localisation.GetText($"{panelPropertyID}headGrade{scoreCriteria.CalculatedGrade}");
            descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{panelPropertyID}generic")}";
            // The statistic is the localised grade label rather than a number.
            stat = scoreText.text;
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
