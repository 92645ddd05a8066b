using System;

[Serializable]
public class VoicePitchMetric : Metric
{
    /// <summary>
    /// Deviation and average are each means of per-take values when combined.
    /// </summary>
    public float deviation;
    public float averagePitch;

    /// <summary>
    /// How many samples of pitch detected per second
    /// </summary>
    public float samplingFrequency;

    //Initialise all data to default values.
    public VoicePitchMetric()
    {
        type = MetricType.VoicePitch.ToString();
        deviation = 0.0f;
        averagePitch = 0.0f;
        samplingFrequency = 0.0f;
    }
}
