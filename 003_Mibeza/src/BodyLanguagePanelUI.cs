/*
 * Fills the body language analysis panel from the open body language score. Setup sets the title
 * first. When no usable score exists, it clears the score and uses the VR error as the statistic.
 * Otherwise it shows the score as a percentage with a grade-specific description. SetCloseAction
 * wires the back button and labels it Continue or Back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mibeza;
using UnityEngine.Events;

public class BodyLanguagePanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI bodylanguageScoreText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;
    public Button backButton;

    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private bool ready = false;

    public Sprite icon;
    public Sprite selectedicon;

    string stat;

    public bool Ready { get { return ready; } }
    public Sprite Icon { get { return icon; } }
    public Sprite SelectedIcon { get { return selectedicon; } }
    public ScoreCriteria.GradeType OverallScore { get { return overallScore; } }

    public string Statistic { get { return stat; } }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.OpenBodyLanguage);
        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        this.titleText.text = Localisation.GetText(id + ANALYSIS_SUBSTRING + panel.GetId() + TITLE_SUBSTRING);
        // A criteria flagged UseTestValue counts as ready even when it is not completed.
        this.ready = scoreCriteria != null && (scoreCriteria.UseTestValue || scoreCriteria.Completed);

        if (!ready)
        {
            this.bodylanguageScoreText.text = "";
            this.overallScore = ScoreCriteria.GradeType.Unknown;
            // Passing true for requiresVR gives the no-VR message when VR is off, and the
            // insufficient-data message otherwise.
            this.stat = AnalysisPanelUIHelper.SetErrorStatusText(false, true);
            return;
        }

        this.overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        string gradeSubstr = id + ANALYSIS_SUBSTRING + panel.GetId() + "/";

        // resultValue is treated as a fraction, so 0.734 becomes 73%.
        this.bodylanguageScoreText.text = Mathf.RoundToInt(scoreCriteria.resultValue * 100).ToString() + "%";
        // The grade text key is {id}/analysis/{panelId}/bodyGrade{n}, for example bodyGrade1,
        // followed by a blank line and the generic text.
        this.descriptionText.text = Localisation.GetText(gradeSubstr + "bodyGrade" + scoreCriteria.CalculatedGrade.ToString()) + "\n\n" + Localisation.GetText(gradeSubstr + "generic");

        this.stat = bodylanguageScoreText.text;
    }

    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        this.backButton.onClick.AddListener(action);

        TextMeshProUGUI textMeshPro = backButton.GetComponentInChildren<TextMeshProUGUI>();

        if (textMeshPro == null)
        {
            return;
        }
        else
        {
            if (actAsAHomePage)
            {
                textMeshPro.text = Localisation.GetText(ANALYSIS_CONTINUE);
            }
            else
            {
                textMeshPro.text = Localisation.GetText(ANALYSIS_BACK);
            }
        }
    }

    private const string ANALYSIS_BACK = "BACK";
    private const string ANALYSIS_CONTINUE = "CONTINUE";
    private const string ANALYSIS_SUBSTRING = "/analysis/";
    private const string TITLE_SUBSTRING = "/title";
}
