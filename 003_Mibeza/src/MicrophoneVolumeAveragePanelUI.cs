/*
 * Shows the graded result of the microphone volume average criterion on an analysis panel. Init
 * looks that criterion up in the config and hands it to Setup. Setup fills the title, grade title
 * and description from localisation keys built from the config ID and the panel ID. Setup also
 * records readiness, the overall grade and a short statistic, which callers read through the
 * interface properties, so those properties hold results only after Init has run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Mibeza;
using Mibeza.Utility;

using static UnityEngine.Debug;

public class MicrophoneVolumeAveragePanelUI : MonoBehaviour, IAnalysisPanel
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
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.MicrophoneVolumeAverage);
        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");
        // A criterion counts as ready only when it exists and is marked Completed; otherwise the
        // grade texts stay unset and the grade stays Unknown.
        ready = scoreCriteria != null && scoreCriteria.Completed;

        if( ready == false )
        {
            scoreText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(false, false);
            return;
        }

        // CalculatedGrade is an index: it picks the grade type from gradeTypesInOrder and also
        // forms the key suffix, so grade 2 reads "{id}/analysis/{panelId}/gradeTitle2".
        overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        string resultScore = $"{id}/analysis/{panel.GetId()}/";

        scoreText.text = Localisation.GetText( $"{resultScore}gradeTitle{scoreCriteria.CalculatedGrade.ToString()}" );
        descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";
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
