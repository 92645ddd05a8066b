/*
 * Analysis panel for response duration. Init looks up the ResponseDuration score criteria and
 * passes the session's response time to Setup. Setup fills the title, a graded description and a
 * minutes-and-seconds score. Ready, OverallScore and Statistic report the outcome and keep their
 * defaults until Init runs. SetCloseAction wires the back button and relabels it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using static ScoreCriteria;
using Mibeza;

public class ResponseDurationPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI scoreText, descriptionText, titleText;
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
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.ResponseDuration);

        Setup(scoreCriteria, analysisData.responseTime, analysisUIConfig.ID, panel);
    }

    void Setup(ScoreCriteria scoreCriteria, float responseTime, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/title");
        // The panel is not ready when the criteria is missing, is not completed, or the response
        // time is zero or negative.
        ready = scoreCriteria != null && scoreCriteria.Completed && responseTime > 0.0f;

        if (!ready)
        {
            scoreText.text = "";
            overallScore = GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else
        {
            // CalculatedGrade is used both as an index into gradeTypesInOrder and as the numeric
            // suffix of the grade text key.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            // Looks up a key such as "{id}/analysis/{panelId}/grade2", then adds a blank line and
            // the panel's generic text.
            string description = Localisation.GetText(string.Format("{0}/analysis/{1}/grade{2}", id, panel.GetId(), scoreCriteria.CalculatedGrade)) + "\n\n" + Localisation.GetText(id + "/analysis/" + panel.GetId() + "/generic");

            TimeSpan timeSpan = TimeSpan.FromSeconds(responseTime);
            // For example, 75 seconds gives Minutes 1 and Seconds 15, shown as "1" plus the
            // minutes label, then "15" plus the seconds label. For 45 seconds the minutes part is
            // left out entirely. Fractional seconds are dropped, so 15.8 shows as 15.
            string minutesText = timeSpan.Minutes == 0 ? "" : timeSpan.Minutes.ToString() + Localisation.GetText(id + "/analysis/minutes");
            string replacedDescription = description.Replace("{TIME}", minutesText + timeSpan.Seconds.ToString() + Localisation.GetText(id + "/analysis/seconds"));
            descriptionText.text = replacedDescription;

            scoreText.text = minutesText + timeSpan.Seconds.ToString() + Localisation.GetText(id + "/analysis/seconds");

            // The short statistic is the same string as the score text.
            stat = scoreText.text;
        }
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
