/*
 * Graph node that runs the performance analysis and chooses trueExit or falseExit by comparing the
 * computed grade of one score criterion with gradeType. It finds the criterion by type or by ID.
 * If that criterion's analysis panel is turned off, the outcome depends only on whether gradeType
 * is Optimal. Any exception is logged with the current module, graph and step, and the node then
 * leaves through the first connected exit.
 */
using System;
using System.Linq;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[CreateNodeMenu("Analysis/Branch")]
public class AnalysisBranchNode : StepNode
{
    public AnalysisUIConfig analysisUIConfig;
    public bool branchOnType;
    public bool branchOnID;
    public ScoreCriteriaType criteriaToBranchFrom;
    public string scoreCriteriaID;

    [Tooltip("if the grade (via scoreCriteria.CalculatedGrade) is equal to this - then true exit output ")]
    public ScoreCriteria.GradeType gradeType;
    [Output]
    public Empty trueExit;
    [Output]
    public Empty falseExit;

    public override void OnEnter()
    {
        base.OnEnter();
        try
        {
            Singleton<PerformanceAnalysisManager>.Instance.CalculateAnalysis();
            ScoreCriteria scoreCriteria;

            // When branchOnType is false, the lookup uses scoreCriteriaID, even if branchOnID is
            // also false.
            if (branchOnType)
            {
                scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(criteriaToBranchFrom);
            }
            else
            {
                scoreCriteria = analysisUIConfig.GetScoreCriteriaByID(scoreCriteriaID);
            }

            // A criterion with no matching panel is treated as active, so its grade is still
            // compared.
            var panel = analysisUIConfig.analysisPanels.FirstOrDefault(ap => ap.GetId() == scoreCriteria.id);
            
            var panelActive = true;
            if(panel != null)
                panelActive = AnalysisPanelsHelper.IsPanelEnabled(panel.type);
            
            if (panelActive)
                OnExit(scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade] == gradeType ? "trueExit" : "falseExit");
            else
            {
                //Insight analysis models may not be on the device and so they will have no score so just go to true/exit rather than false
                if (gradeType == ScoreCriteria.GradeType.Optimal)
                    this.OnExit("trueExit");
                else
                    this.OnExit("falseExit");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"{e}, Analysis Branch Node: Error in branch node - check analysis config. " +
                             $"Current module: {Singleton<ScenarioManager>.Instance.CurrentScenario.ID}, " +
                             $"current graph: {Singleton<StepSequencer>.Instance.currentGraph.name}, " +
                             $"current step: {Singleton<StepSequencer>.Instance.CurrentStep.name}");
            
            // Tries "exit", then "falseExit", then "trueExit". If none of them is connected, the
            // node does not exit.
            string[] potentialExitPaths = new string[] { "exit", "falseExit", "trueExit" };
            foreach (var path in potentialExitPaths)
            {
                if (GetOutputPort(path).IsConnected)
                {
                    OnExit(path);
                    break;
                }
            }
        }
    }
}
