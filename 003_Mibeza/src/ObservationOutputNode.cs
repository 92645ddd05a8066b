/*
 * Routes on an observation round's score by exiting through the output whose index matches the
 * first range that contains the score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Mibeza;


[CreateNodeMenu("Flow/Observation Output")]
public class ObservationOutputNode : StepNode
{
    public ObservationRound observationRound;
    public List<string> outputs;

    public ObservationOutputNode()
    {
        outputs = new List<string>();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        OnExit("outputs " + ExitVia());
    }

    /// <summary>
    /// Each entry is min:max, inclusive. For example, entries 0:4 and 5:10 with a score of 7 return
    /// 1, so the exit is "outputs 1". Overlapping ranges go to the earlier entry, no match gives 0,
    /// and a non-numeric entry makes int.Parse throw.
    /// </summary>
    public int ExitVia()
    {
        for (var i = 0; i < outputs.Count; i++)
        {
            string[] output = outputs[i].Split(':');
            int min = int.Parse(output[0]);
            int max = int.Parse(output[1]);
            if (observationRound.CurrentScore() >= min && observationRound.CurrentScore() <= max)
                return i;
        }
        return 0;
    }
}
