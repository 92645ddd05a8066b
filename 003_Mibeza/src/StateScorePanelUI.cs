/*
 * Analysis panel that reports a graded state as a title and description. Init takes the criteria
 * named by the panel's first listed criteria ID. Setup copies the grade type and localised grade
 * texts into the UI, and Statistic repeats the grade title.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ScoreCriteria;
using Mibeza;
using Mibeza.Utility;

public class StateScorePanelUI : MonoBehaviour, IAnalysisPanel
{
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;

    public Button backButton;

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
        // The panel must list at least one criteria ID, and only the first one is used.
        ScoreCriteria scoreCriteria = analysisUIConfig.GetScoreCriteriaByID(panel.usingScoreCriterias[0]);

        Setup(scoreCriteria, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria scoreCriteria, string id, AnalysisPanel panel) {
        // When not ready, the title and description text are left as they were, unlike the fields
        // set in the else branch.
        ready = scoreCriteria != null && scoreCriteria.Completed;

        if (!ready) {
            this.overallScore = GradeType.Unknown;
            this.stat = AnalysisPanelUIHelper.SetErrorStatusText();
        }
        else {
            this.overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            // This shared key prefix yields keys like "{id}/analysis/{panelId}/grade2" and
            // ".../gradeTitle2".
            string s = $"{id}/analysis/{panel.GetId()}/";

            descriptionText.text = Localisation.GetText($"{s}grade{scoreCriteria.CalculatedGrade}");

            string gradeTitle = Localisation.GetText($"{s}gradeTitle{scoreCriteria.CalculatedGrade}");
            titleText.text = gradeTitle;

            // The summary statistic is the same localised grade title shown in the panel header.
            this.stat = gradeTitle;
        }
    }

    public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage) {
        backButton.onClick.AddListener(action);

        TextMeshProUGUI tmpUUI = backButton.GetComponentInChildren<TextMeshProUGUI>();
        // Without a label child, the back button keeps its existing text and only the listener is
        // added.
        if (!tmpUUI) return;

        if (actAsAHomePage) {
            tmpUUI.text = Localisation.GetText("CONTINUE");
        }
        else {
            tmpUUI.text = Localisation.GetText("BACK");
        }
    }
}
