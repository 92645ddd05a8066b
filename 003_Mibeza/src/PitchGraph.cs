/*
 * Plots pitch readings as marker objects on a UI graph and, when a recording ends, writes summary
 * statistics to a text log and passes range bounds to an overlay. Awake derives pixels per hertz
 * and per time unit from the container size and maxFrequency and maxDuration, positions the guide
 * lines, then calls Reset to clear the markers and stored values. UpdateWithNewPitches and Plot
 * append values to allPitchValues and instantiate markers coloured by loudness and the vocal-fry
 * threshold. FinalizeGraph computes the mean and population standard deviation of the positive
 * values, counts the values inside and outside one deviation, and sends min, mean ± deviation and
 * max to the overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PitchGraph : MonoBehaviour
{
    [SerializeField] [FormerlySerializedAs("graphSpanValue")]
    private int maxFrequency;

    [SerializeField] [FormerlySerializedAs("duration")]
    private int maxDuration;

    [SerializeField] [FormerlySerializedAs("pitchMarker")]
    private GameObject pitchMarkerPrefab;

    [SerializeField] private float dbThreshold;
    [SerializeField] private float vocalFryThreshold;

    [Header("UI References")] [SerializeField]
    private RectTransform graphContainer;

    [SerializeField] private RectTransform vocalFryLine;
    [SerializeField] private RectTransform averageLine;
    [SerializeField] private RectTransform sdUp;
    [SerializeField] private RectTransform sdDown;
    [SerializeField] private TextMeshProUGUI logText;

    [SerializeField] private PitchDetector.OverlayVertical overlay;

    /// <summary>
    /// These are scale factors: a container 400 high with maxFrequency 400 gives 1 unit per Hz on
    /// y, and length does the same for time on x.
    /// </summary>
    private float height;
    private float length;

    private float standardDeviation;
    private float average;
    private List<float> allPitchValues = new List<float>();

    /// <summary>
    /// These are the bounds handed to the overlay; only FinalizeGraph sets them.
    /// </summary>
    private float minY;
    private float midBottomY;
    private float midTopY;
    private float maxY;

    private void Awake()
    {
        height = graphContainer.sizeDelta.y / maxFrequency;
        length = graphContainer.sizeDelta.x / maxDuration;

        // configure lines
        UpdateLines();

        overlay?.SetOverlaySettings(height);

        Reset();
    }

    /// <summary>
    /// Converts hertz to y with height; after Reset, the average and deviation lines all sit at 0.
    /// </summary>
    private void UpdateLines()
    {
        // vocal fry line
        vocalFryLine.anchoredPosition = new Vector2(0f, vocalFryThreshold * height);

        // average line
        averageLine.anchoredPosition = new Vector2(0f, average * height);

        // standard deviation lines
        sdDown.anchoredPosition = new Vector2(0f, (average - standardDeviation) * height);
        sdUp.anchoredPosition = new Vector2(0f, (average + standardDeviation) * height);
    }

    public void Reset()
    {
        // Stats are zeroed before UpdateLines so the lines return to the baseline.
        average = 0f;
        standardDeviation = 0f;

        // clear all point data
        overlay?.HideOverlay();
        InitData();
        ClearPoints();
        UpdateLines();
    }

    public void FinalizeGraph()
    {
        NewLog("Stopped recording.");
        UpdateStats();
        CountSamplesInAverageRange();
        FindMinMaxValues();

        overlay?.DisplayOverlay(minY, midBottomY, midTopY, maxY);
    }

    private void InitData()
    {
        allPitchValues = new List<float>();
    }

    private static bool IsValidPitch(float pitch)
    {
        return pitch > 0f;
    }

    /// <summary>
    /// Non-positive pitches are stored in allPitchValues without a marker and later filtered out by
    /// AllValidPitchValues. Positive ones are truncated to whole hertz and plotted at the same
    /// time. An empty list returns early.
    /// </summary>
    public void UpdateWithNewPitches(List<float> pitchList, float time, float db)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("This component is not ready to receive data yet");
            return;
        }
		
        var validPitches = new List<float>();

		if (pitchList.Count == 0)
			return;
		
        foreach (var pitch in pitchList)
        {
            if (IsValidPitch(pitch))
            {
                validPitches.Add((int) pitch);
            }
            else
            {
                allPitchValues.Add((int) pitch);
            }
        }
		
        if (validPitches.Count <= 0)
        {
            return;
        }

        foreach (var pitch in validPitches)
        {
            Plot(pitch, time, db);
        }
    }

    /// <summary>
    /// The marker is black when db is below dbThreshold, otherwise red below vocalFryThreshold and
    /// white above it. The stored value is truncated but the marker uses the raw pitch, so 72.6 Hz
    /// at a fry threshold of 80 draws red and stores 72.
    /// </summary>
    public void Plot(float pitch, float time, float db)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("This component is not ready to receive data yet");
            return;
        }

        // Add all pitch values
        allPitchValues.Add((int) pitch);

        // Set color based on threshold
        Color pointColor = db < dbThreshold ? Color.black :
            pitch < vocalFryThreshold ? Color.red : Color.white;

        // Add point
        AddPoint(pitchMarkerPrefab, graphContainer, time, pitch, pointColor);
    }

    /// <summary>
    /// Both lists must have the same length, and every entry shares one db value.
    /// </summary>
    public void Plot(List<float> pitches, List<float> times, float db)
    {
        if (pitches.Count != times.Count)
        {
            Debug.LogError("pitches and times must have the same number of entries");
            return;
        }

        var numPitches = pitches.Count();
        for (var i = 0; i < numPitches; i++)
        {
            Plot(pitches[i], times[i], db);
        }
    }

    private void ClearPoints()
    {
        // Every child of graphContainer is destroyed, so anything else parented there is removed
        // too.
        foreach (Transform point in graphContainer.transform)
        {
            Destroy(point.gameObject);
        }
    }

    private List<float> AllValidPitchValues()
    {
        return allPitchValues.Where(IsValidPitch).ToList();
    }

    private void AddPoint(GameObject prefab, Transform container, float time, float value, Color color)
    {
        var pitchMarker = Instantiate(prefab, container);

        // Plot the point
        var pitchMarkerRectTransform = pitchMarker.GetComponent<RectTransform>();
        // x is length times time and y is height times the pitch.
        pitchMarkerRectTransform.anchoredPosition = new Vector2(length * time, height * value);

        // change color
        pitchMarker.GetComponent<Image>().color = color;
    }

    /// <summary>
    /// This is a population deviation, dividing by the count. With no positive values, the average
    /// and deviation keep their earlier values. For 100, 120 and 140 the average is 120 and the
    /// deviation is √(800/3) ≈ 16.33, so the second log line reports (120 − 16.33) × 100 / 120 ≈
    /// 86.39%.
    /// </summary>
    private void UpdateStats()
    {
        var validPitchValues = AllValidPitchValues();
        if (validPitchValues.Any())
        {
            average = validPitchValues.Average();
            standardDeviation =
                Mathf.Sqrt(validPitchValues.Average(v => Mathf.Pow(v - average, 2)));
        }

        midBottomY = average - standardDeviation;
        midTopY = average + standardDeviation;

        AddLineToLog("Standard Deviation: " + standardDeviation.ToString("0.00"));
        AddLineToLog("Standard Deviation is " + ((average - standardDeviation) * 100f / average).ToString("0.00") +
                     "% away from the average");
    }

    /// <summary>
    /// Values exactly on average ± deviation count as inside the range; the percentages are taken
    /// over the number of valid values.
    /// </summary>
    private void CountSamplesInAverageRange()
    {
        int numAbove = 0;
        int numBelow = 0;
        int numSd = 0;

        var validPitchValues = AllValidPitchValues();

        foreach (var value in validPitchValues)
        {
            if (value > average + standardDeviation)
            {
                numAbove++;
            }
            else if (value < average - standardDeviation)
            {
                numBelow++;
            }
            else
            {
                numSd++;
            }
        }

        AddLineToLog("Average values count: " + numSd + " (" +
                     (numSd * 100f / validPitchValues.Count).ToString("0.00") + "%)");
        AddLineToLog("Above average values count: " + numAbove + " (" +
                     (numAbove * 100f / validPitchValues.Count).ToString("0.00") + "%)");
        AddLineToLog("Below average values count: " + numBelow + " (" +
                     (numBelow * 100f / validPitchValues.Count).ToString("0.00") + "%)");
    }

    private void FindMinMaxValues()
    {
        var validPitchValues = AllValidPitchValues();
        // With no positive values, both bounds fall back to 0.
        if (!validPitchValues.Any())
        {
            minY = 0f;
            maxY = 0f;
            return;
        }

        var minValue = validPitchValues.Min();
        var maxValue = validPitchValues.Max();

        minY = minValue;
        maxY = maxValue;
    }

    private void AddLineToLog(string text)
    {
        // Appends a line, while NewLog replaces the whole text.
        logText.text += "\n" + text;
    }

    private void NewLog(string text)
    {
        logText.text = text;
    }
}
