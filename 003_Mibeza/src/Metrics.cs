using System;

/// <summary>
/// The metrics block of a submission: total capture time, platform, all metrics and the transcript.
/// </summary>
[Serializable]
public class Metrics
{
    public string customisationId;
    public float captureDuration;
    public string platform;
    public Metric[] metrics;

    //The transcript to be included as part of the report
    public Transcript transcript;
}
