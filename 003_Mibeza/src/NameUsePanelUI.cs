/*
 * Shows which keywords from a localised list appear in the transcript, graded by the name use
 * count criterion. Init passes that criterion and the transcript to Setup. Setup sets readiness
 * and the grade, highlights each match in the names text, and fills the description and the count
 * statistic.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using Mibeza;
using Mibeza.Utility;

using static UnityEngine.Debug;

public class NameUsePanelUI : MonoBehaviour, IAnalysisPanel
{
    public Button backButton;
    public TextMeshProUGUI namesText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;

    private bool ready;

    public Sprite icon;
    public Sprite selectedicon;

    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;

    private string stat;

    public bool Ready => ready;
    public Sprite Icon => icon;
    public Sprite SelectedIcon => selectedicon;
    public ScoreCriteria.GradeType OverallScore => overallScore;
    public string Statistic => stat;


    public void Init(Mibeza.AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.NameUseCount);
        Setup(scoreCriteria, analysisUIConfig.ID, panel, analysisData.transcript);
    }


    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel, string transcript)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");
        // Readiness requires the criterion to exist and be Completed; otherwise the names text is
        // cleared and the grade stays Unknown.
        ready = scoreCriteria != null && scoreCriteria.Completed;

        if( ready == false )
        {
            namesText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
            return;
        }

        overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        string keyWords = Localisation.GetText(id + "/" + scoreCriteria.parameters);
        // The keyword list comes from the localisation entry named by the criterion's parameters,
        // and the transcript extension returns the entries it matched. The count shown below comes
        // from resultValue, not from the length of this array.
        string[] keywordsMatch = transcript.GetKeywordMatchesOrAlternatives(keyWords);
        // The cast truncates resultValue, so 2.9 becomes 2.
        int matchesFoundNumber = (int)scoreCriteria.resultValue;

        string matches = "";
        if (ready)
        {
            for (int i = 0; i < keywordsMatch.Length; i++)
            {
                string capMatch = keywordsMatch[i];
                // Each match gets its first character upper-cased, so "team" becomes "Team", and
                // is then wrapped in a colour tag.
                capMatch = capMatch[0].ToString().ToUpper() + capMatch.Substring(1, capMatch.Length - 1);
                matches += "<color=#FF9416>" + capMatch + "</color>";
            }
        }

        namesText.text =  matches;

        // A count of one uses the singular instance key; every other count, including zero, uses
        // the plural instances key.
        stat = matchesFoundNumber == 1 ? matchesFoundNumber.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/instance")
            : matchesFoundNumber.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/instances");

        descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";
    }

    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        // Each call adds another listener. The label changes only when a TextMeshPro child exists:
        // CONTINUE for a home page, BACK otherwise.
        backButton.onClick.AddListener(action);
        var bt = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!bt) return;

        if (actAsAHomePage)
                bt.text = Localisation.GetText("CONTINUE");
            else bt.text = Localisation.GetText("BACK");
    }
}
