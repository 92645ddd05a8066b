/*
 * ScriptableObject survey definition holding an ID, an optional group, questions, a score range
 * and flags. Answers collected at runtime go in results, which is never saved into the asset.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "SurveyData", menuName = "Mibeza/Survey", order = 1)]
public class Survey : ScriptableObject, IIdentifiable  
{
    /// <summary>
    /// FormerlySerializedAs keeps data that was saved under the old field name "ID".
    /// </summary>
    [SerializeField, FormerlySerializedAs("ID")] string id;
    public string ID => id;

    [SerializeField, Tooltip("Multiple surveys can belong to a group - they must have the same content")]
    string groupID;
    /// <summary>
    /// An empty group falls back to the survey's own ID, so an ungrouped survey forms a group of
    /// one.
    /// </summary>
    public string GroupID => string.IsNullOrEmpty(groupID) ? ID : groupID;

    public string[] questions;

    [SerializeField] bool shouldAutoPopulate = true;

    public bool provideResponses;

    /// <summary>
    /// NonSerialized, so the list starts empty on each load and is not written to the asset.
    /// </summary>
    [System.NonSerialized]
    public List<int> results = new List<int>();

    [ReadOnly, Tooltip("The minScore is currently forced to be 1 as surveySequence doesn't handle other cases.")]
    public int minScore = 1;

    public int maxScore = 5;

    public bool skippable;
}
