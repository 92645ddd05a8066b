using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Time spent looking at each gaze target, keyed by target name.
/// </summary>
[Serializable]
public class GazeMetric : Metric
{
    public GazeCaptureType captureType;
    
    /// <summary>
    /// The targets the user is looking at, ordered by proportion time spent looking
    /// </summary>
    public Dictionary<string, float> targets = new Dictionary<string, float>();


    //Initialise all data to default values.
    public GazeMetric()
    {
        type = MetricType.Gaze.ToString();
        captureType = GazeCaptureType.HeadTracking;
    }

    //Combine two gazeMetrics by concatinating the targets and adding the proportion of time for entries with the same name.
    public override void Combine(Metric other)
    {
        var gazeMetric = other as GazeMetric;

        // A null or mismatched metric, or one with null targets, only logs a warning.
        if (gazeMetric != null && gazeMetric.targets != null)
        {
            foreach (var target in gazeMetric.targets)
            {
                // Values are added per name. For example, {a:0.4} combined with {a:0.2,b:0.1}
                // gives {a:0.6,b:0.1}. The result is a Dictionary, so entry order is not
                // guaranteed to be by proportion.
                if (targets != null && targets.ContainsKey(target.Key))
                {
                    targets[target.Key] += target.Value;
                }
                else
                {
                    // Throws if this metric's own targets was set to null. The null check above
                    // only covers the ContainsKey branch.
                    targets.Add(target.Key, target.Value);
                }
            }
        }
        else
        {
            Debug.LogWarning("Incompatible metric type.");
        }
    }
}
