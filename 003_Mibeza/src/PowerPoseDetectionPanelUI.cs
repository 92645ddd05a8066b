/*
 * Shows how long a power pose was held, graded by the power pose criterion. Init looks the
 * criterion up by type, and Setup fills the title, a duration text and a description. In the
 * description, the {TIME} placeholder is replaced with that duration, and the statistic repeats
 * the duration.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

using Mibeza;
using Mibeza.Utility;

using static UnityEngine.Debug;

public class PowerPoseDetectionPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI scoreText;    

    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;

    public Button backButton;

    private bool ready;

    public Sprite icon;
    public Sprite selectedicon;

    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown ;

    private string stat;

    public bool Ready => ready;
    public Sprite Icon => icon;
    public Sprite SelectedIcon => selectedicon;
    public ScoreCriteria.GradeType OverallScore => overallScore;
    public string Statistic => stat;

    public void Init(Mibeza.AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.PowerPose);
        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");
        // Readiness requires the criterion to exist and be Completed; otherwise the score text is
        // cleared and the grade stays Unknown.
        ready = scoreCriteria != null && scoreCriteria.Completed;

        if( ready == false )
        {
            scoreText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(false, true);
            return;
        }

        overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        string gradeText = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";

        // resultValue is read as seconds, and only the Minutes and Seconds parts of the TimeSpan
        // are used. A value of 75 gives "1", the minutes text, "15" and the seconds text; 45 drops
        // the minutes part and gives "45" and the seconds text.
        TimeSpan t = TimeSpan.FromSeconds(scoreCriteria.resultValue);
        string timeSring = t.Minutes == 0 ? "" : t.Minutes.ToString() + Localisation.GetText($"{id}/analysis/minutes");
        // The duration appears in the description only where the localised grade or generic text
        // contains the {TIME} token. The score text below builds the same duration string.
        string resultString = gradeText.Replace("{TIME}", timeSring + t.Seconds.ToString() + Localisation.GetText($"{id}/analysis/seconds"));

        descriptionText.text = resultString;
        this.scoreText.text = timeSring + t.Seconds.ToString() + Localisation.GetText($"{id}/analysis/seconds");
        stat = this.scoreText.text;
    }


    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        backButton.onClick.AddListener(action);
        var bt = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!bt) return;

        if (actAsAHomePage)
                bt.text = Localisation.GetText("CONTINUE");
            else bt.text = Localisation.GetText("BACK");
    }
}
