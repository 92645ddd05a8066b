/*
 * Analysis panel for word count. Init fetches the WordCount criteria, and Setup fills the title, a
 * graded description, a statistics line and a short count statistic, all from the criteria's
 * result value.
 */
using UnityEngine;
using UnityEngine.UI;
using static ScoreCriteria;
using TMPro;
using Mibeza;

public class WordCountPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText, statisticsText;
    public Button backButton;
    private bool ready;
    private GradeType overallScore = GradeType.Unknown;
    public Sprite icon, selectedicon;
    private string stat;

    public bool Ready
    {
        get
        {
            return ready;
        }
    }

    public Sprite Icon
    {
        get
        {
            return icon;
        }
    }

    public Sprite SelectedIcon
    {
        get
        {
            return selectedicon;
        }
    }

    GameObject IAnalysisPanel.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    public GradeType OverallScore
    {
        get
        {
            return overallScore;
        }
    }

    public string Statistic
    {
        get
        {
            return stat;
        }
    }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.WordCount);

        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/title");

        // When not ready, the statistics line is blanked but the description is left as it was.
        ready = scoreCriteria != null && scoreCriteria.Completed;

        if (!ready)
        {
            overallScore = GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
            statisticsText.text = "";
        }
        else
        {
            // CalculatedGrade indexes gradeTypesInOrder and also forms the "grade{n}" key suffix
            // below.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            descriptionText.text = Localisation.GetText(string.Format("{0}/analysis/{1}/grade{2}", id, panel.GetId(), scoreCriteria.CalculatedGrade)) + "\n\n" + Localisation.GetText(id + "/analysis/" + panel.GetId() + "/generic");

            string replacedDescription = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/statistics");
            // The localised template holds a "{wordCount}" placeholder. For example, "You said
            // {wordCount} words" with a result of 42 becomes "You said 42 words".
            statisticsText.text = replacedDescription.Replace("{wordCount}", scoreCriteria.resultValue.ToString());

            // The singular "word" text is used only for exactly 1. A result of 0 reads "0"
            // followed by the "words" text.
            stat = scoreCriteria.resultValue == 1 ? scoreCriteria.resultValue.ToString() + " " + Localisation.GetText(id + "/analysis/" + panel.GetId() + "/word") : scoreCriteria.resultValue.ToString() + " " + Localisation.GetText(id + "/analysis/" + panel.GetId() + "/words");
        }
    }

    public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage)
    {
        backButton.onClick.AddListener(action);

        TextMeshProUGUI tmpUUI = backButton.GetComponentInChildren<TextMeshProUGUI>();
        // Without a label child, the button text stays unchanged and only the listener is added.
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
