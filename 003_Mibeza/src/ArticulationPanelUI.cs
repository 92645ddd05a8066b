/*
 * Fills the articulation analysis panel from the word speed score, using the filler word score
 * only for its count. Init looks up both criteria and hands off to Setup. When the word speed
 * score is missing or incomplete, Setup blanks the panel and uses an error message as the
 * statistic. Otherwise it sets the grade, the statistics text and the description from localised
 * templates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Mibeza;
using UnityEngine.Events;

public class ArticulationPanelUI : MonoBehaviour, IAnalysisPanel
{
    public Button backButton;
    public TextMeshProUGUI statisticsText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;

    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private bool ready = false;
    private ScoreCriteria fillerScoreCriteria;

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
        ScoreCriteria wpmScoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.WordSpeed);
        this.fillerScoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.FillerWordFrequency);

        Setup(wpmScoreCriteria, analysisData.responseTime, analysisUIConfig.ID, panel);

    }

    void Setup(ScoreCriteria scoreCriteria, float responseTime, string id, AnalysisPanel panel)
    {
        this.titleText.text = Localisation.GetText(id + ANALYSIS_SUBSTRING + panel.GetId() + TITLE_SUBSTRING);
        // Only a completed word speed score makes the panel ready.
        this.ready = scoreCriteria != null && scoreCriteria.Completed;

        if (!ready)
        {
            this.statisticsText.text = "";
            this.overallScore = ScoreCriteria.GradeType.Unknown;
            // Passing true for requiresInternet gives the no-internet message when internet is
            // off, and the insufficient-data message otherwise.
            this.stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
            return;
        }

        // CalculatedGrade is used as an index into gradeTypesInOrder, so it must fall within that
        // list.
        this.overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        // The rate is rounded to the nearest whole number, so 132.6 becomes 133.
        int WPM = (int)Mathf.Round(scoreCriteria.resultValue);
        string body = Localisation.GetText(id + ANALYSIS_SUBSTRING + panel.GetId() + STATISTICS_SUBSTRING);

        // With no filler criteria the replacement value is null, and string.Replace with null
        // removes the {fillerCount} placeholder.
        this.statisticsText.text = body.Replace(WPM_TEXT_REPLACE, WPM.ToString()).Replace(FILLER_TEXT_REPLACE, fillerScoreCriteria?.resultValue.ToString());

        TimeSpan totalTime = TimeSpan.FromSeconds(responseTime);

        // The grade key follows GRADE_FORMAT: grade 2 for config X and panel P reads
        // X/analysis/P/grade2. The panel's generic text follows after a blank line.
        string displayStr = Localisation.GetText(string.Format(GRADE_FORMAT, id, panel.GetId(), scoreCriteria.CalculatedGrade)) + "\n\n" + Localisation.GetText(id + ANALYSIS_SUBSTRING + panel.GetId() + GENERIC_SUBSTRING);
        // For a 95 second response, Minutes is 1 and Seconds is 35, giving 1 plus the minutes text
        // and 35 plus the seconds text. Under a minute, for example 42 seconds, the minutes part
        // is dropped.
        string timeMinsAdd = totalTime.Minutes == 0 ? "" : totalTime.Minutes.ToString() + Localisation.GetText(id + TIME_MINUTES_SUBSTRING);
        string timeSecsAdd = totalTime.Seconds.ToString() + Localisation.GetText(id + TIME_SECONDS_SUBSTRING);

        string description = displayStr.Replace(TIME_TEXT_REPLACE, timeMinsAdd + timeSecsAdd).Replace(WPM_DESCRIPTION_REPLACE, WPM.ToString());
      this.descriptionText.text = description;

         this.stat = statisticsText.text;
    }

    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        // The listener is added on each call, even when the button has no text child to relabel.
        // The label reads CONTINUE when the panel acts as a home page and BACK otherwise.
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

    private static readonly string GRADE_FORMAT = "{0}/analysis/{1}/grade{2}";
    private const string ANALYSIS_BACK = "BACK";
    private const string ANALYSIS_CONTINUE = "CONTINUE";
    private const string ANALYSIS_SUBSTRING = "/analysis/";
    private const string TITLE_SUBSTRING = "/title";
    private const string STATISTICS_SUBSTRING = "/statistics";
    private const string GENERIC_SUBSTRING = "/generic";
    private const string WPM_TEXT_REPLACE = "{wordSpeed}";
    private const string WPM_DESCRIPTION_REPLACE = "{WPM}";
    private const string FILLER_TEXT_REPLACE = "{fillerCount}";
    private const string TIME_TEXT_REPLACE = "{TIME}";
    private const string TIME_MINUTES_SUBSTRING = "/analysis/minutes";
    private const string TIME_SECONDS_SUBSTRING = "/analysis/seconds";
}
