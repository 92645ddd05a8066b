/*
 * Shows the analysis review screen, built from the override prefab if one is set and otherwise
 * from the sequence bank entry "AnalysisReview". It then gives the screen this node's analysis
 * config.
 */
using UnityEngine;
using Mibeza;
using Mibeza.Utility;
using XNode;

[CreateNodeMenu("Analysis/Review")]
public class AnalysisReviewNode : StepNode
{
    private const string SEQUENCE_NAME = "AnalysisReview";
    public AnalysisUIConfig analysisUIConfig;

    [Tooltip("Leave blank for the new standard review screen otherwise you can override here")]
    public GameObject analysisReviewSequencePrefab;

    public override void OnEnter()
    {
        base.OnEnter();
        // The Unity object bool check treats an unassigned or destroyed prefab as absent.
        AnalysisReviewSequence sequence = analysisReviewSequencePrefab 
            ? InstantiatePrefabObj<AnalysisReviewSequence>(analysisReviewSequencePrefab)
            : InstantiateSequenceFromBank<AnalysisReviewSequence>(SEQUENCE_NAME);
        sequence.analysisUIConfig = analysisUIConfig;
    }

}
