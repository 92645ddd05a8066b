using UnityEngine;
using XNode;
using Mibeza;
using Mibeza.Utility;


/// <summary>
/// Exits through the dynamic port named by the survey's result, falling back to "exit".
/// </summary>
[CreateNodeMenu("Flow/Likert Survey Output")]
public class LikertSurveyOutputNode : StepNode
{
    public LikertSurvey likertSurvey;

    public override void OnEnter()
    {
        base.OnEnter();

        // GetOutput is called twice, so it must return the same value for both calls.
        if (likertSurvey.GetOutput() != null)
        {
            OnExit(likertSurvey.GetOutput());
        }
        else
        {
            Debug.LogError("Exiting via the exit output because cou;dn't find correct output for likert");
            OnExit(); // Default output
        }
    }

    /// <summary>
    /// Sets up all the likert survey idea for the dynamic outputs within nodes
    /// </summary>
    public void GetLikertOutputs()
    {
        if (likertSurvey)
        {
            foreach (LikertSurvey.LikerResultOutput result in likertSurvey.outputs)
            {
                bool isCopy = false;
                foreach (XNode.NodePort output in DynamicOutputs)
                {
                    if (output.fieldName == result.outputID)
                    {
                        // we are a duplicate so dont add
                        isCopy = true;
                    }
                }

                if (!isCopy) // If we aren't a copy then once more
                {
                    AddDynamicOutput(typeof(Empty), fieldName: result.outputID);
                }
            }
        }
    }
}
