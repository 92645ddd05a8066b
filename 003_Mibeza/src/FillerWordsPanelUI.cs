/*
 * Fills a filler-words results panel for IAnalysisPanel from two criteria looked up in Init:
 * WordSpeed and FillerWordFrequency. Readiness is decided by the word-speed criterion alone, while
 * the grade, count and description all come from the filler-word criterion. Localised templates
 * are filled by replacing the {fillerCount} and {FWS} placeholders with the rounded filler count.
 * When not ready, the statistics text is cleared, the grade is Unknown, and the statistic becomes
 * helper-generated error text with flags that differ from the eye-contact panel's. SetCloseAction
 * binds and labels the back button.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Mibeza;
using UnityEngine.UI;

//managing the change of data in panels from various sources
public class FillerWordsPanelUI : MonoBehaviour, IAnalysisPanel
{
    public Button backButton;
    public TextMeshProUGUI statisticsText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI titleText;
    private ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
    private bool ready;
    public Sprite icon;
    public Sprite selectedicon;
    private string stat;

    public bool Ready
    {
        get { return ready; }
    }

    public Sprite Icon
    {
        get {return icon; }
    }

    public Sprite SelectedIcon
    {
        get { return selectedicon; }
    }

    GameObject IAnalysisPanel.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    public ScoreCriteria.GradeType OverallScore
    {
        get { return overallScore; }
    }

    public string Statistic
    {
        get { return stat; }
    }

    public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
    {
        ScoreCriteria wordSpeedCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.WordSpeed);
        ScoreCriteria fillerWordsScoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.FillerWordFrequency);
        Setup(fillerWordsScoreCriteria, wordSpeedCriteria, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria fillerWordsScoreCriteria, ScoreCriteria wordSpeedCriteria, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/title");
        // Only completion of the word-speed criterion counts here; test values are not considered.
        ready = wordSpeedCriteria != null && wordSpeedCriteria.Completed;
        if (!ready)
        {
            statisticsText.text = "";
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
        }
        else
        {
            overallScore = fillerWordsScoreCriteria.gradeTypesInOrder[fillerWordsScoreCriteria.CalculatedGrade];
            // The result is rounded into a whole count, for example 4.6 gives 5. Mathf.RoundToInt
            // sends exact halves to the even number, so 2.5 gives 2.
            int fillerWords = Mathf.RoundToInt(fillerWordsScoreCriteria.resultValue);
            string statisticsTextValue = Localisation.GetText(id + "/analysis/" + panel.GetId() + "/statistics");
            // A template such as "{fillerCount} fillers" becomes "5 fillers" for a count of 5.
            statisticsText.text = statisticsTextValue.Replace("{fillerCount}", fillerWords.ToString());
            // Replace runs on the joined grade and generic text, so {FWS} is filled in whichever
            // part contains it.
            string desc = (Localisation.GetText(id + "/analysis/" + panel.GetId()+ "/grade" + fillerWordsScoreCriteria.CalculatedGrade.ToString()) + "\n\n" +
            Localisation.GetText(id + "/analysis/" + panel.GetId() + "/generic")).Replace("{FWS}", fillerWords.ToString());
            descriptionText.text = desc; //appending the text (grade.Generic)
            stat = statisticsText.text; 
        }

    }
    
    /// <summary>
    /// Each call adds another listener without removing earlier ones. The label reads CONTINUE on a
    /// home page and BACK otherwise, and stays untouched when the button has no text child.
    /// </summary>
    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        //whatever action is passed is bound to the back button
        backButton.onClick.AddListener(action);

        //we take the child, we check if they are assigned to an object
        TextMeshProUGUI backButtonText = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!backButtonText)
        {
            return;
        }

        //based on what is assigned , we assign text
        if (actAsAHomePage)
        {
            backButtonText.text = Localisation.GetText("CONTINUE");
        }
        else
        {
            backButtonText.text = Localisation.GetText("BACK");
        }
    }
}
