using System;

/// <summary>
/// Body language result for one take or the combined report.
/// </summary>
[Serializable]
public class BodyLanguageMetric : Metric
{
    public float bodyLanguageScore;

    //Initialise all data to default values.
    public BodyLanguageMetric()
    {
        type = MetricType.BodyLanguage.ToString();
        bodyLanguageScore = 0.0f;
    }
}
