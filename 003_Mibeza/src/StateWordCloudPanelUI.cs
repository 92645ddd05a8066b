/*
 * Analysis panel that shows, as a word cloud, which expected keywords appeared in a session state.
 * Setup reads a localised list of alternatives keyed by the criteria's parameters and matches it
 * against the session state stored under the same parameters. It spawns one CloudWord for each
 * cleaned entry that matched, then sets the grade, subtitle, description and a phrase-count
 * statistic. Start forces a layout rebuild of the word container.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ScoreCriteria;
using Mibeza;
using Mibeza.Utility;
using System.Linq;

public class StateWordCloudPanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText, subTitleText;
    public Button backButton;

    public GameObject cloudWordPrefab;
    public Transform cloudWordsContainer;

    private bool ready;

    private GradeType overallScore = GradeType.Unknown;

    public Sprite icon, selectedicon;

    private string stat;

    public bool Ready {
        get {
            return this.ready;
        }
    }

    public Sprite Icon {
        get {
            return this.icon;
        }
    }

    public Sprite SelectedIcon {
        get {
            return this.selectedicon;
        }
    }

    GameObject IAnalysisPanel.gameObject {
        get {
            return this.gameObject;
        }
    }

    public GradeType OverallScore {
        get {
            return this.overallScore;
        }
    }

    public string Statistic {
        get {
            return this.stat;
        }
    }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig) {
        // The criteria must have the StateWordCloud type and the panel's first criteria ID.
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByTypeAndID(ScoreCriteriaType.StateWordCloud, panel.usingScoreCriterias[0]);

        Setup(scoreCriteria, analysisUIConfig.ID, analysisData, panel);
    }

    void Setup(ScoreCriteria scoreCriteria, string id, AnalysisData analysisData, AnalysisPanel panel) {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.id + "/title");

        this.ready = scoreCriteria != null && scoreCriteria.Completed;

        string[] matches = new string[0];

        if (this.ready) {
            // scoreCriteria.parameters serves twice: as the suffix of the localisation key and as
            // the name of the session state to match.
            string rawAltData = Localisation.GetText(id + "/" + scoreCriteria.parameters);
            // The cleaned list drives which words are displayed. The raw text, with alternatives
            // still in it, is what the matcher receives.
            string[] altData = TextUtils.RemoveAlternativesAndCleanup(rawAltData);
            matches = TextUtils.GetKeywordMatchesOrAlternatives(ScenarioManager.Instance.currentSession.GetState(scoreCriteria.parameters), rawAltData);

            for (int i = 0; i < altData.Length; i++) {
                // Comparison ignores case, so "Hello" in the list matches "hello" in matches. Each
                // list entry is checked on its own, so repeated entries spawn repeated words.
                if (matches.Contains(altData[i], StringComparer.OrdinalIgnoreCase)) {
                    Instantiate(cloudWordPrefab, cloudWordsContainer).GetComponent<CloudWord>().SetupWord(altData[i], CloudWord.BGType.enabled);
                }
            }
        }

        if (!ready) {
            this.overallScore = GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else {
            this.overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            // A per-grade subtitle such as "subtitleGrade2" is preferred. When that text is empty,
            // the panel's plain subtitle is used.
            if (string.IsNullOrEmpty(Localisation.GetText($"{id}/analysis/{panel.id}/subtitleGrade{scoreCriteria.CalculatedGrade}"))) {
                subTitleText.text = Localisation.GetText(id + "/analysis/" + panel.id + "/subtitle");
            }
            else {
                subTitleText.text = Localisation.GetText($"{id}/analysis/{panel.id}/subtitleGrade{scoreCriteria.CalculatedGrade}");
            }

            descriptionText.text = Localisation.GetText($"{id}/analysis/{panel.id}/grade{scoreCriteria.CalculatedGrade}") + "\n\n" + Localisation.GetText(id + "/analysis/" + panel.id + "/generic");

            // Counts entries in matches, not spawned words. Exactly one uses the "phrase" text,
            // and any other count, including 0, uses "phrases".
            stat = matches.Length == 1 ? matches.Length.ToString() + " " + Localisation.GetText(id + "/analysis/" + panel.id + "/phrase") : matches.Length.ToString() + " " + Localisation.GetText(id + "/analysis/" + panel.id + "/phrases");
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Forcing the rebuild here arranges any words spawned before the first frame without
        // waiting for the regular layout pass.
        Refresh();
    }

    private void Refresh() {
        LayoutRebuilder.ForceRebuildLayoutImmediate(cloudWordsContainer.GetComponent<RectTransform>());
    }

    public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage) {
        backButton.onClick.AddListener(action);

        TextMeshProUGUI tmpUUI = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!tmpUUI) return;

        if (actAsAHomePage) {
            tmpUUI.text = Localisation.GetText("CONTINUE");
        }
        else {
            tmpUUI.text = Localisation.GetText("BACK");
        }
    }
}
