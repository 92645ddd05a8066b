using System;

/// <summary>
/// Average loudness in decibels.
/// </summary>
[Serializable]
public class VoiceVolumeMetric : Metric
{
    public float averageDecibels;

    //Initialise all data to default values.
    public VoiceVolumeMetric()
    {
        type = MetricType.VoiceVolume.ToString();
        averageDecibels = 0.0f;
    }
}
