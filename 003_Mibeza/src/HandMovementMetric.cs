using System;

/// <summary>
/// Hand movement result, stored as an average velocity.
/// </summary>
[Serializable]
public class HandMovementMetric : Metric
{
    public float averageVelocity;

    //Initialise all data to default values.
    public HandMovementMetric()
    {
        type = MetricType.HandMovement.ToString();
        averageVelocity = 0.0f;
    }
}
