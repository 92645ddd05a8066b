/*
 * Holds a filler-word count with the matched words, and merges another filler metric into this
 * one.
 */
using System;
using UnityEngine;

[Serializable]
public class FillerAnalysisMetric : Metric
{
    public int count;
    public string[] matches;


    //Initialise all data to default values.
    public FillerAnalysisMetric()
    {
        type = MetricType.FillerAnalysis.ToString();
        count = 0;
        matches = new string[] {};
    }

    //Combine two fillerAnalysisMetrics by adding the score, matches and concatinating the arrays.
    public override void Combine(Metric other)
    {
        var otherFillerAnalysis = other as FillerAnalysisMetric;
        if (otherFillerAnalysis != null)
        {
            // Counts add and match lists join with this metric's entries first: count 1 with
            // ["um"] plus count 2 with ["uh","um"] gives 3 and ["um","uh","um"]. Any other metric
            // type only logs a warning and leaves this one unchanged.
            this.count += otherFillerAnalysis.count;
            var mergedMatches = new string[this.matches.Length + otherFillerAnalysis.matches.Length];
            Array.Copy(this.matches, mergedMatches, this.matches.Length);
            Array.Copy(otherFillerAnalysis.matches, 0, mergedMatches, this.matches.Length, otherFillerAnalysis.matches.Length);
            this.matches = mergedMatches;

        }
        else
        {
            Debug.LogWarning("Incompatible metric type.");
        }
    }
}
