/*
 * Shows the group eye contact result as one analysis panel. Init takes the GroupEyeContact
 * criterion from the UI config, and Setup fills the title, a percentage score, the description,
 * and the exposed grade and statistic. The panel is ready when the criterion exists and either
 * uses a test value or is completed; otherwise the score is blanked, the grade is Unknown and the
 * statistic holds the helper's error text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using UnityEngine.Events;

public class GroupEyeContactPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI scoreText;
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
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.GroupEyeContact);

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
            // CalculatedGrade is used as an index into gradeTypesInOrder and also picks the
            // grade{n} localisation key.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            // resultValue is read as a fraction: 0.734 becomes 73.4, rounds to 73 and shows as
            // 73%.
            string percentCorrect = Mathf.RoundToInt(scoreCriteria.resultValue * 100).ToString();
            scoreText.text = $"{percentCorrect}%";
            // The grade text and the generic text are separated by a blank line.
            descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";
            stat = scoreText.text;
        }
    }

    /// <summary>
    /// Labels the back button CONTINUE when the panel acts as the home page and BACK otherwise;
    /// without a text child, only the listener is added.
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
