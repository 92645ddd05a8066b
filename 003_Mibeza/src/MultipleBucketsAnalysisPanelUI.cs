/*
 * Lists a set of bucket criteria as word tags and grades the panel by a separate counting
 * criterion. Init reads the counting criterion named by the panel's first using-criteria entry,
 * splits its parameters into bucket criterion IDs and resolves each one, dropping IDs that are not
 * found. Setup creates one tag per resolved bucket and highlights it when that bucket reached its
 * target grade. It then fills the subtitle, description and statistic from the counter's grade,
 * and Start rebuilds the tag container's layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.Events;
using Mibeza;
using Mibeza.Utility;
using TMPro;
using System.Linq;

public class MultipleBucketsAnalysisPanelUI : MonoBehaviour, IAnalysisPanel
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
        // The counter must be the first entry in usingScoreCriterias and must have the
        // MultiBucketsCount type, or this lookup finds nothing and the panel is left with its
        // default values.
        ScoreCriteria multiBucketCounter = analysisUIConfig.GetScoreCriteriaByTypeAndID(ScoreCriteriaType.MultiBucketsCount, panel.usingScoreCriterias[0]);

        if (multiBucketCounter == null)
        {
            UnityEngine.Debug.LogError("Analysis panel " + panel.GetId() + " requires MultiBucketsCount to be the first element in UsingScoreCriterias");
            return;
        }

        // Here we are using the using score Criteria
        string[] criteriaParams = PerformanceAnalysisHelper.GetCleanListOfParameters(multiBucketCounter.parameters);
        List<ScoreCriteria> bucketsScoreCriteriaList = new List<ScoreCriteria>();

        for(int i=0;i< criteriaParams.Length; i++)
        {
            ScoreCriteria bucketSc = analysisUIConfig.GetScoreCriteriaByID(criteriaParams[i]);
            if(bucketSc != null)
            {
                bucketsScoreCriteriaList.Add(bucketSc);
            }
        }

        Setup(multiBucketCounter, bucketsScoreCriteriaList, analysisUIConfig.ID, panel);
    }

    private void Setup(ScoreCriteria multiBucketsCounter, List<ScoreCriteria> bucketsScoreCriteriaList, string id, AnalysisPanel panel)
    {
        titleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/title");

        // Readiness needs every bucket criterion to be Completed; the counter's own Completed flag
        // is not checked here. An empty list passes both All checks, so zero buckets counts as
        // ready.
        ready = bucketsScoreCriteriaList.All(sc => sc != null) && bucketsScoreCriteriaList.All(sc => sc.Completed);

        int bucketAchieved = 0;
        foreach ( ScoreCriteria sc in bucketsScoreCriteriaList )
        {
            // Tags are created before the readiness check, so they appear even when the panel ends
            // up in the error state.
            GameObject word = Instantiate(cloudWordPrefab, cloudWordsContainer);
            CloudWord cloudWordcomponent = word.GetComponent<CloudWord>();

            // A bucket is achieved when gradeTypesInOrder[CalculatedGrade] equals its
            // gradeParameter. For example, with grade types in order A, B and gradeParameter B,
            // CalculatedGrade 1 highlights the tag and adds one to bucketAchieved, while 0 does
            // not.
            bool isCorrect = sc.gradeTypesInOrder[sc.CalculatedGrade] == sc.gradeParameter;
            cloudWordcomponent.SetupWord( Localisation.GetText($"{id}/{sc.parameters}/title"), isCorrect == true ?  CloudWord.BGType.enabled : CloudWord.BGType.disabled);

            if (isCorrect == true)
            {
                bucketAchieved++;
            }

        }

        if (ready == false)
        {
            overallScore = ScoreCriteria.GradeType.Unknown;
            stat = AnalysisPanelUIHelper.SetErrorStatusText(true, false);
            return;
        }

        overallScore = multiBucketsCounter.gradeTypesInOrder[multiBucketsCounter.CalculatedGrade];

        // The grade-specific subtitle key is used when its text is non-empty; otherwise the shared
        // subtitle key is used.
        if (string.IsNullOrEmpty(Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitleGrade{multiBucketsCounter.CalculatedGrade}")) == true)
        {
             subTitleText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitle")}";
        }
        else
        {
            subTitleText.text = Localisation.GetText($"{id}/analysis/{panel.GetId()}/subtitleGrade{multiBucketsCounter.CalculatedGrade}");
        }

        descriptionText.text = $"{Localisation.GetText($"{id}/analysis/{panel.GetId()}/grade{multiBucketsCounter.CalculatedGrade}")}\n\n{Localisation.GetText($"{id}/analysis/{panel.GetId()}/generic")}";
        // The statistic is the count of achieved buckets. Exactly one uses the singular phrase
        // key, and any other count, including 0 and 3, uses the plural phrases key.
        stat = bucketAchieved == 1 ? bucketAchieved.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/phrase")
            : bucketAchieved.ToString() + " " + Localisation.GetText($"{id}/analysis/{panel.GetId()}/phrases");
    }

    private void Start()
    {
        Refresh();
    }

    private void Refresh()
    {
        // Recomputes the container's layout at once, so tags instantiated by Setup get their
        // positions without waiting for the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(cloudWordsContainer.GetComponent<RectTransform>());
    }


    public void SetCloseAction(UnityAction action, bool actAsAHomePage)
    {
        // Each call adds another listener. The label changes only when the button has a
        // TextMeshPro child: it uses the CONTINUE key on a home page and BACK otherwise.
        backButton.onClick.AddListener(action);
        var bt = backButton.GetComponentInChildren<TextMeshProUGUI>();
        if (!bt) return;


        if (actAsAHomePage)
            bt.text = Localisation.GetText("CONTINUE");
        else bt.text = Localisation.GetText("BACK");
    }

}
