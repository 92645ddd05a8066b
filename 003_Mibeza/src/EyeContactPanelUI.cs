/*
 * Fills an eye-contact results panel from the EyeContactTime score criterion and exposes
 * readiness, grade, statistic and icons through IAnalysisPanel. Init looks up the criterion and
 * hands it to Setup, which builds every localisation key as "id/analysis/panelId/..." for the
 * title, grade text and generic text. When the criterion is missing or unfinished, the panel
 * reports not ready, an Unknown grade and error text as its statistic. SetCloseAction is called
 * separately to wire and label the back button.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using Mibeza;

public class EyeContactPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText; 
    public Button backButton;
    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private bool ready;
    public Sprite icon;
    public Sprite selectedicon;
    private string stat;

    public bool Ready
    {
        get { return ready; }
    }

    public Sprite Icon
    {
        get { return icon; }
    }

    public Sprite SelectedIcon
    {
        get { return selectedicon; }
    }

    GameObject IAnalysisPanel.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    public ScoreCriteria.GradeType OverallScore
    {
        get { return overallScore; }
    }
    public string Statistic
    {
        get { return stat; }
    }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria eyeContactTime = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.EyeContactTime);
        Setup(eyeContactTime, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/title");
        // Ready needs a criterion that is either completed or set to use its test value. Otherwise
        // the else branch, which indexes by CalculatedGrade, is skipped.
        ready = scoreCriteria != null && (scoreCriteria.UseTestValue || scoreCriteria.Completed);
        if (!ready)
        {
            scoreText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(false, true);
        }
        else
        {
            // CalculatedGrade is both the index into gradeTypesInOrder and the key suffix below.
            // For example, grade 2 picks the third grade type and the ".../grade2" description.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];
            // resultValue is treated as a fraction: 0.734 becomes 73.4, rounds to 73 and shows as
            // "73%".
            scoreText.text = Mathf.RoundToInt(scoreCriteria.resultValue * 100f) + "%";
            descriptionText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/grade" + scoreCriteria.CalculatedGrade) + "\n\n" + Localisation.GetText(id + "/analysis/" + panel.GetId() + "/generic");
            stat = scoreText.text;
        }
    }

    /// <summary>
    /// Adds rather than replaces a listener, so each call stacks another handler. If no child text
    /// exists, the action is still bound but the label is left unchanged.
    /// </summary>
    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        //whatever action is passed is bound to the back button
        backButton.onClick.AddListener(action);

        //we take the child, we check if they are assigned to an object
        TextMeshProUGUI backButtonText = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!backButtonText)
        {
            return;
        }

        //based on what is assigned , we assign text
        if (actAsAHomePage)
        {
            backButtonText.text = Localisation.GetText("CONTINUE");
        }
        else
        {
            backButtonText.text = Localisation.GetText("BACK");
        }
    }
}
