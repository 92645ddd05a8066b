/*
 * Collects microphone volume readings and places reference lines on a graph container. Awake
 * derives scale factors from the container size, graphSpanValue and duration, then places the low,
 * high and silence lines. Each UpdateVolumeGraph call stores a shifted reading and adds a smoothed
 * point positioned by the detector's recording time. FinalGraph then moves the average line to the
 * mean and the two deviation lines one standard deviation either side of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PitchDetector;
using TMPro;
using UnityEngine;

public class VolumeGraph : MonoBehaviour
{
    List<Vector2> pointList = new List<Vector2>();
    List<float> valuesList = new List<float>();

    [SerializeField] MicrophonePitchDetector detector;
    
    [Header("Settings")] [SerializeField] int graphSpanValue;
    [SerializeField] int duration;
    [SerializeField] int movingAverageLength;
    [SerializeField] float volumeLow;
    [SerializeField] float volumeHigh;
    [SerializeField] float volumeSilence;

    [Header("UI References")] [SerializeField]
    RectTransform graphContainer;
    [SerializeField] RectTransform averageLine;
    [SerializeField] RectTransform lowLine;
    [SerializeField] RectTransform highLine;
    [SerializeField] RectTransform silenceLine;
    [SerializeField] RectTransform sdUp;
    [SerializeField] RectTransform sdDown;
    [SerializeField] TextMeshProUGUI logText;

    [SerializeField] OverlayHorizontal overlay;

    float heightMultiplier;
    float lengthMultiplier;
    float movingAverage;
    int movingAverageCount;
    float standardDeviationAboveAverage;
    float standardDeviationBelowAverage;

    void Awake()
    {
        // Example: a 300-high container with graphSpanValue 60 gives 5 per unit, so a volumeLow of
        // 20 puts lowLine at 100.
        heightMultiplier = graphContainer.sizeDelta.y / graphSpanValue;
        lengthMultiplier = graphContainer.sizeDelta.x / duration;
        SetupThresholds();
        overlay?.SetOverlaySettings(lengthMultiplier);
    }

    void SetupThresholds()
    {
        lowLine.anchoredPosition = new Vector2(0, heightMultiplier * volumeLow);
        highLine.anchoredPosition = new Vector2(0, heightMultiplier * volumeHigh);
        silenceLine.anchoredPosition = new Vector2(0, heightMultiplier * volumeSilence);
        averageLine.anchoredPosition = new Vector2(0, 0);
        sdUp.anchoredPosition = new Vector2(0, 0);
        sdDown.anchoredPosition = new Vector2(0, 0);
    }

    public void ResetGraph()
    {
        pointList = new List<Vector2>();
        valuesList = new List<float>();
        movingAverageCount = 0;
        movingAverage = 0;
        ResetLineRenderer();
        EmptyMarkers();
        SetupThresholds();
    }

    public void FinalGraph()
    {
        LineRenderer_MeanAllPoints();
        CalculateStandardDeviation();
    }

    public void UpdateVolumeGraph(float db)
    {
        // Truncates toward zero, then shifts up by graphSpanValue: with a span of 60, a reading of
        // -42.7 is stored as 18.
        valuesList.Add((int)db + graphSpanValue);
        LineRenderer_MovingAverageVolume(movingAverageLength);
    }

    void EmptyMarkers()
    {
        foreach (Transform child in graphContainer.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void ResetLineRenderer()
    {
        pointList = new List<Vector2>();
    }

    void LineRenderer_MeanAllPoints()
    {
        // Average throws on an empty list, so FinalGraph needs at least one reading since the last
        // reset.
        float average = valuesList.Average();
        averageLine.anchoredPosition = new Vector2(0, heightMultiplier * average);
    }

    /// <summary>
    ///     Progressive moving average that doesn't use the entire list at each step
    /// </summary>
    void LineRenderer_MovingAverageVolume(int movingAverageLength)
    {
        // The first movingAverageLength readings are summed and plotted as a running mean. When
        // the count reaches the length, the sum becomes the mean, and each later reading moves it
        // by 1/(length+1) of the gap. Example with length 3: readings 10, 20 and 30 plot 10, 15
        // and 20, and a fourth reading of 40 plots 20 + 20/4 = 25.
        movingAverageCount++;

        // With a length of 0, the warm-up phase is skipped and each point is just the latest
        // reading.
        if (movingAverageCount > movingAverageLength)
        {
            movingAverage += (valuesList.Last() - movingAverage) / (movingAverageLength + 1);
            AddPointToLineRenderer(new Vector2(lengthMultiplier * detector.RecordingTime, heightMultiplier * movingAverage));
        }
        else
        {
            movingAverage += valuesList.Last();

            if (movingAverageCount == movingAverageLength)
            {
                movingAverage /= movingAverageCount;
                AddPointToLineRenderer(new Vector2(lengthMultiplier * detector.RecordingTime, heightMultiplier * movingAverage));
            }
            else
            {
                AddPointToLineRenderer(new Vector2(lengthMultiplier * detector.RecordingTime, heightMultiplier * (movingAverage / movingAverageCount)));
            }
        }
    }

    void LineRenderer_AllPoints(List<float> valuesList)
    {
        foreach (float value in valuesList)
        {
            if (value > 0)
            {
                AddPointToLineRenderer(new Vector2(lengthMultiplier * detector.RecordingTime, heightMultiplier * value));
            }
        }
    }

    void AddPointToLineRenderer(Vector2 point)
    {
        pointList.Add(point);
    }

    double CalculateStandardDeviation()
    {
        double result = 0;
        double mean = 0;

        // With no readings, the mean and deviation stay 0, so both deviation lines move to 0.
        if (valuesList.Any())
        {
            mean = valuesList.Average();
            // This is the population deviation, averaged over all n readings. Readings 10 and 20
            // give a mean of 15 and a deviation of 5.
            result = Math.Sqrt(valuesList.Average(v => Math.Pow(v - mean, 2)));
        }
        // Update standard deviation range
        standardDeviationAboveAverage = (float)(mean + result);
        standardDeviationBelowAverage = (float)(mean - result);

        sdDown.anchoredPosition = new Vector2(0, standardDeviationBelowAverage * heightMultiplier);
        sdUp.anchoredPosition = new Vector2(0, standardDeviationAboveAverage * heightMultiplier);

        return result;
    }

    void CountSamplesInAverageRange()
    {
        // Check where the values lay
        int above = 0, below = 0, within = 0;
        for (int i = 0; i < valuesList.Count; i++)
        {
            // Values exactly on a bound count as within.
            if (valuesList[i] > standardDeviationAboveAverage)
                above++;
            else if (valuesList[i] < standardDeviationBelowAverage)
                below++;
            else
                within++;
        }
    }

    void AddLineToLog(string text)
    {
        logText.text += '\n' + text;
    }

    void NewLog(string text)
    {
        logText.text = text;
    }
}
