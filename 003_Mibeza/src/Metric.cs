using System;

/// <summary>
/// Base class for report metrics. The type string tells subclasses apart once serialised.
/// </summary>
[Serializable]
public class Metric
{
    [ReadOnly]
    public string type;

    //Virtual methods with default behaviour, being overwrotten by subclasses.
    public virtual void Combine(Metric other) { }
}
