using UnityEngine;

/* Overview
 * 
 * This script stores the information of what is used by the analysis panels to perform a speech analysis and present the results to the users.
 */

[CreateAssetMenu(fileName = "AnalysisUIConfig", menuName = "Mibeza/Analysis UI Config")]
public class AnalysisUIConfig : ScriptableObject, IIdentifiable
{
    [SerializeField] private string id;
    public string ID { get { return id; } }

    // Flag whether to enable data tracking such as speech recognition, prosody, body tracking, participation used
    public bool useSpeechRecognition;
    [Tooltip("Prosody includes pitch and volume analysis")]
    public bool useProsody;
    public bool userBodyTracking;
    public bool trackParticipation;

    /// <summary>
    /// Turn this off when a Recording node follows, so recording does not start early.
    /// </summary>
    [Tooltip("When analysis control is used it can just trigger recording, but if we are followed by a Recording Node we don't want this to start yet - so set to false")]
    public bool autoStartRecording;

    [Tooltip("Tick to display additional controls during a recording sequence, used for autocue")]

    public bool enableAdditionalControllerUI;
    [Tooltip("The name of the object - e.g. autocueControls")]

    public string controllerName;

    /// <summary> Different types of analysis that can be supplied through pre authored csv.</summary>
    public enum AnalysisType { None, PassFail, Detailed, Participation }
    public AnalysisType analysisType;

    public ScoreCriteria[] scoreCriterias;

    // Supplied by the PlayNarrationSequence node, e.g. : "cricket_positive_1,cricket_positive_2,cricket_negative_1"
    public string[] keywordBuckets;

    public AnalysisPanel[] analysisPanels;

    /// <summary>
    /// Criteria IDs that are not found give null from the lookup, and reading Completed on that
    /// null throws.
    /// </summary>
    public bool AnalysisPanelDataAvailable(AnalysisPanel panel)
    {
        if (panel.usingScoreCriterias != null && panel.usingScoreCriterias.Length != 0)
        {
            foreach (var scoreCriteriaKey in panel.usingScoreCriterias)
            {
                var scoreCriteria = GetScoreCriteriaByID(scoreCriteriaKey);

                if(!scoreCriteria.Completed)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first criteria of the given type, or null with a logged error.
    /// </summary>
    public ScoreCriteria GetScoreCriteriaByType(ScoreCriteriaType type)
    {
        foreach (var scoreCriteria in scoreCriterias)
        {
            if (scoreCriteria.type == type)
            {
                return scoreCriteria;
            }
        }

        Debug.LogError($"No Score criteria was returned for {type}");
        return null;
    }

    public ScoreCriteria GetScoreCriteriaByTypeAndID(ScoreCriteriaType type, string id)
    {
        foreach (var scoreCriteria in scoreCriterias)
        {
            if (scoreCriteria.type == type && scoreCriteria.id == id)
            {
                return scoreCriteria;
            }
        }

        Debug.LogError($"No Score criteria was returned for type {type} and id {id}");
        return null;
    }

    /// <summary>
    /// Returns the first criteria with a matching id, so duplicate ids hide each other.
    /// </summary>
    public ScoreCriteria GetScoreCriteriaByID(string id)
    {
        foreach (var scoreCriteria in scoreCriterias)
        {
            if (scoreCriteria.id == id)
            {
                return scoreCriteria;
            }
        }

        Debug.LogError($"No Score criteria was returned for id {id}");
        return null;
    }
}
