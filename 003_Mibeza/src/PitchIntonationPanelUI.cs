/*
 * Shows the graded result of the pitch criterion. Init looks the criterion up by type, and Setup
 * fills the title, description and grade title from localisation keys built from the config ID and
 * the panel ID. Setup also sets readiness, the overall grade and the statistic that are read
 * through the interface properties.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Mibeza;
using Mibeza.Utility;

using static UnityEngine.Debug;

public class PitchIntonationPanelUI : MonoBehaviour, IAnalysisPanel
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
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.Pitch);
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
            stat = AnalysisPanelUIHelper.SetErrorStatusText(false, false);
            return;
        }

        overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        string resultScore = $"{id}/analysis/{panel.GetId()}/";
        // The description is only the grade-specific text, with no generic paragraph appended;
        // grade 1 reads "{id}/analysis/{panelId}/grade1".
        descriptionText.text = Localisation.GetText( $"{resultScore}grade{scoreCriteria.CalculatedGrade}" );

        scoreText.text = Localisation.GetText( $"{resultScore}gradeTitle{scoreCriteria.CalculatedGrade.ToString()}" );

        // The statistic is the localised grade title itself.
        stat = scoreText.text;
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
