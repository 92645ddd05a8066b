/*
 * Shows a localised list of phrases as word tags, highlights the ones the transcript contains, and
 * grades the panel by a phrase count criterion. Init finds that criterion by type and by the
 * panel's first using-criteria ID, then passes it with the analysis data to Setup. Setup lists
 * matched phrases first and unmatched phrases after them. Only when the criterion is completed
 * does it fill the subtitle, description, grade and statistic. Start rebuilds the tag container's
 * layout once the tags exist.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.Events;
using Mibeza;
using Mibeza.Utility;
using TMPro;
using System.Linq;
using Utility = Mibeza.Utility;

public class PhraseDetectionPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI subTitleText;
    public Button backButton;

    public GameObject cloudWordPrefab;
    public Transform cloudWordsContainer;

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
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByTypeAndID(ScoreCriteriaType.PhraseCount, panel.usingScoreCriterias[0]);
        Setup(scoreCriteria, analysisUIConfig.ID, analysisData, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, Mibeza.AnalysisData analysisData, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");
        ready = scoreCriteria != null && scoreCriteria.Completed;

        // A missing PhraseCount criteria has no phrases to show, so only the error status is set.
        if (scoreCriteria == null)
        {
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
            return;
        }
        string scorePhrases = Localisation.GetText(id + "/" + scoreCriteria.parameters);
        // The cleaned array is what gets displayed and compared. The raw localised string, with
        // its alternatives, is what the transcript is searched with.
        string[] scorePhrasesCleanArray = Utility.TextUtils.RemoveAlternativesAndCleanup(scorePhrases);

        string[] matches = analysisData.transcript.GetKeywordMatchesOrAlternatives(scorePhrases);

        // check matches
        if (ready)
        {
            for (int i = 0; i < scorePhrasesCleanArray.Length; i++)
            {
                // Matching ignores case, so a transcript match "Thank You" highlights the listed
                // phrase "thank you".
                if (matches.Contains(scorePhrasesCleanArray[i], System.StringComparer.OrdinalIgnoreCase))
                {
                    GameObject word = Instantiate(cloudWordPrefab, cloudWordsContainer);
                    word.GetComponent<CloudWord>().SetupWord(scorePhrasesCleanArray[i], CloudWord.BGType.enabled);
                }
            }
        }

        // This second pass runs whether or not the criterion is completed. An incomplete result
        // therefore shows the phrases not found in the transcript as disabled tags and leaves out
        // the matched ones.
        for (int i = 0; i < scorePhrasesCleanArray.Length; i++)
        {
            if (matches.Contains(scorePhrasesCleanArray[i], System.StringComparer.OrdinalIgnoreCase) == false)
            {
                GameObject word = Instantiate(cloudWordPrefab, cloudWordsContainer);
                word.GetComponent<CloudWord>().SetupWord(scorePhrasesCleanArray[i], CloudWord.BGType.disabled);
            }
        }

        if (ready == false)
        {
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
            return;
        }

        overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

        // The grade-specific subtitle is preferred when its localised text is non-empty; otherwise
        // the shared subtitle key is used.
        if( string.IsNullOrEmpty(Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitleGrade{scoreCriteria.CalculatedGrade}")) == true )
        {
            subTitleText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitle")}";
        }
        else
        {
            subTitleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitleGrade{scoreCriteria.CalculatedGrade}");
        }

        descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{scoreCriteria.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";
        // The statistic counts the entries returned by the transcript search, not the listed
        // phrases. With three listed phrases and two found, it reads "2" followed by the plural
        // phrases text.
        stat = matches.Length == 1 ? matches.Length.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/phrase")
            : matches.Length.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/phrases");
    }

    private void Start()
    {
        Refresh();
    }

    private void Refresh()
    {
        // Forces an immediate layout pass so the tags added in Setup are positioned at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(cloudWordsContainer.GetComponent<RectTransform>());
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
