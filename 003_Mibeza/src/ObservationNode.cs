/*
 * Runs an observation by creating the Observation sequence from the bank, giving it the
 * observation data and instantiating each add-on prefab as a child of that sequence.
 */
using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using XNode;
using Mibeza.Utility;


[CreateNodeMenu("Common/Observation")]
public class ObservationNode : StepNode
{
    public ObservationData observation;
    [Tooltip("These get instantiated into the scene so we can extend functionality")]
    [SerializeField]
    private GameObject[] addOnPrefabs;

    /* OPTION */
    [Output]
    public Empty skipAnalysisOption;

    private const string SEQUENCE_NAME = "Observation";

    public override void OnEnter()
    {
        base.OnEnter();
        var observationInstance = InstantiateSequenceFromBank<ObservationSequence>(SEQUENCE_NAME);
        observationInstance.observationData = observation;


        // Add-ons are parented with worldPositionStays false, so they keep their prefab offsets
        // relative to the sequence's transform.
        foreach (var addonPrefab in addOnPrefabs)
        {
            Instantiate(addonPrefab, observationInstance.transform, false);
        }
    }

    /// <summary>
    /// True only when the first round asks for a pre-analysis popup; missing data or an empty round
    /// list give false.
    /// </summary>
    private bool HasPreAnalysisPopup()
    {
        if (observation == null || observation.rounds == null || observation.rounds.Length == 0)
        {
            return false;
        }
        return observation.rounds[0].preAnalysisPopup;
    }

    /// <summary>
    /// Replaces the whole add-on array with one that holds only addonObj, so any earlier entries
    /// are dropped.
    /// </summary>
    public void AddOnPrefab(GameObject addonObj)
    {
        var listaddon = new List<GameObject>();
        listaddon.Add(addonObj);
        addOnPrefabs = listaddon.ToArray();
    }
}
