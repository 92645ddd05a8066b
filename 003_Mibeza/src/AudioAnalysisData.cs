/*
 * Plain data holder for the average pitch and volume, their standard deviation, the raw pitch
 * samples and a normalised version of each value.
 */
using System.Collections.Generic;

public class AudioAnalysisData
{
    public float averagePitch;
    public float averageVolume;
    public float standardDeviation;

    public List<float> pitchValues = new List<float>();

    public float normalizedPitch;
    public float normalizedVolume;
    public float normalizedStandardDeviation;
}
