using System;
using UnityEngine;

[Serializable]
public class TranscriptMetric : Metric
{
    public string transcript;


    //Initialise all data to default values.
    public TranscriptMetric()
    {
        type = MetricType.Transcript.ToString();
        transcript = "";
    }

    //Combine two transcript metrics by concatenating the transcript.
    public override void Combine(Metric other)
    {
        var otherTranscript = other as TranscriptMetric;
        if (otherTranscript != null)
        {
            // A space is added after each take. For example, "" then "hi " then "yes " gives "hi
            // yes  ".
            this.transcript = this.transcript + otherTranscript.transcript + " ";
        }
        else
        {
            Debug.LogWarning("Incompatible metric type.");
        }
    }
}
