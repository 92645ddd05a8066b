/*
 * Turns a stream of volume or pitch readings into a scrolling bar graph and, after a recording,
 * into a summary graph with a range overlay. Update runs every frame and takes a value either from
 * the volume detector or from a queue filled by pitch-detector callbacks. Every sampleFrameCount
 * frames it normalises the latest sample into valueRange and pushes it into a circular buffer that
 * is handed to ValuesToTexture. Listen resets the stats and starts recording samples into a
 * fixed-size history. Stop can compute the average and deviation from a trimmed copy of that
 * history, recalibrate valueRange and position the range image, while ShowHistory resamples the
 * history to graphLength bars. Start creates the buffer and the cached RectTransforms that Update
 * and the overlay methods rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza;
using CircularBuffer;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Utility = Mibeza.Utility;

public class AudioVisualiserUI : MonoBehaviour
{
	[Header("Input")]
	[SerializeField]
	[Tooltip("Source of the values to be displayed - either pitch or volume")]
	[FormerlySerializedAs("source")]
	private Source inputSource;

	[Tooltip("Scale the incoming values - this will affect the stats calculations (only works for volume)")]
	[Range(0.0f, 20f)]
	[SerializeField]
	[FormerlySerializedAs("valueScale")]
	private float inputScale = 1.0f;

	/// <summary>
	/// Update emits one bar every sampleFrameCount frames, and the volume path averages the frames
	/// in between; at 60 frames per second a value of 5 gives 12 bars per second.
	/// </summary>
	[SerializeField]
	[Tooltip("Scale how many incoming values per bar are used - effectively slows down the scrolling")]
	[Range(1, 12)]
	[FormerlySerializedAs("timeScale")]
	private int sampleFrameCount = 5;

	[SerializeField]
	[Tooltip("Mirrors the graph in the y-axis, note shader needs to be set to mirrored also")]
	private bool mirrored = false;

	[Tooltip("Increasing this value smooths the final graph, 0 or 1 is no smoothing")]
	[SerializeField]
	private int smoothingWindow = 0;

	[SerializeField]
	private float generatorFrequency = 150f;
	[SerializeField]
	private float generatorAmplitude = 0.75f;

    [Tooltip("After the visualiser is told to stop it can either freeze the graph or continue to update it with 0 signal to allow run off")]
    [SerializeField]
	private StopBehaviour stopBehaviour;

	[Header("Graphing")]
	[FormerlySerializedAs("numBars")]
	[SerializeField]
	[Tooltip("Number of bars on graph, should match the value on the ValuesToTexture and Shader material")]
	private int graphLength = 128;

	[SerializeField]
	[Tooltip("Min and max values for the Y axis - affected by Calibration")]
	private Vector2 valueRange = new Vector2(0.0f, 1.0f);

	[SerializeField]
	[Tooltip("Margin to allow beyond calibration")]
	private float calibrationMargin = 0.3f;

	[SerializeField]
	[Tooltip("Type of range display - peak, average or standard deviation")]
	private RangeDisplayType rangeDisplayType = RangeDisplayType.Peak;

	[Header("References")]
	[Tooltip("Ref to the component responsible for sending this to a shader")]
	[SerializeField]
	private ValuesToTexture valuesToTexture;

	[SerializeField]
	[Tooltip("Image used to show a range from the previous recording")]
	private Image rangeFill;

	public Vector2 ValueRange => valueRange;
	/// <summary>
	/// Holds up to MaxHistoryLength samples recorded while listening, with numHistorySamples
	/// counting the filled entries; once it is full, later samples still move min and max but are
	/// not stored.
	/// </summary>
	private float[] history;
	private int numHistorySamples;

	private float InputScale => inputScale;
	private CircularBuffer<float> circularBuffer;

	private Mode currentMode;
	private int sampleFrame;
	private float sliceSampleSum;

	private bool calibrateOnStop;

	private RectTransform rangeRectTransform;
	private RectTransform graphHolderRect;
	private VolumeDetector volumeDetector;

	public Stats stats;
	
	/// <summary>
	/// The two queues hold parallel entries, each pitch with the time it becomes due; OnPitchUpdate
	/// fills them and UpdateSampleFromPitchDetector drains them.
	/// </summary>
	private Queue<float> pitchQueue = new Queue<float>();
	private Queue<float> pitchTimingQueue = new Queue<float>();	
	private float lastPitchUpdate;
	private float pitchUpdateGap;

	/// <summary>
	/// A pitch callback whose decibel level is below this threshold yields a single NullValue
	/// instead of its pitches.
	/// </summary>
	private const float VolumeThreshold = -50f;
	private const int MaxHistoryLength = 12960;
	private float pitchSum;
	private int pitchCount;
	/// <summary>
	/// NullValue marks a frame with no pitch: such samples are kept out of the stats and drawn as a
	/// 0 bar.
	/// </summary>
	const float NullValue = -1;
	/// <summary>
	/// Only pitches strictly between minPitchValue and maxPitchValue are queued.
	/// </summary>
	private const float maxPitchValue = 900f;
	private const float minPitchValue = 50f;

    /// <summary>
    /// If valuesToTexture is missing, the method returns before the buffer and RectTransforms are
    /// created. The range image's parent supplies the graph height used when sizing the overlay,
    /// and a pitch source subscribes OnPitchUpdate to the detector.
    /// </summary>
    void Start()
	{
		SetRangeUIVisibility(false);
		ResetStats();
		
		if (valuesToTexture == null)
		{
            Debug.LogError("No output for this visualiser");
			return;
		}
        circularBuffer = new CircularBuffer<float>(graphLength);

        rangeRectTransform = rangeFill.gameObject.GetComponent<RectTransform>();
        graphHolderRect = rangeFill.transform.parent.gameObject.GetComponent<RectTransform>();

		if (inputSource == Source.PitchDetector)
		{
			var detector = PerformanceAnalysisManager.Instance.PitchDetector;
			if (detector == null)
			{
				Debug.LogError("No pitch detector found");
				return;
			}

			detector.onPitchDetected += OnPitchUpdate;
        }

		valuesToTexture.SetValues(circularBuffer.ToArray());
	}

	/// <summary>
	/// A fresh history array is allocated. Min and max start at the opposite extremes so the first
	/// sample replaces both.
	/// </summary>
	void ResetStats()
	{
        history = new float[MaxHistoryLength];
		numHistorySamples = 0;
        stats.min = float.MaxValue;
        stats.max = float.MinValue;
        stats.numSamples = 0;
        stats.average = 0;
        stats.deviation = 0;
	}

    /// <summary>
    /// A call made while already listening is ignored, so the calibrate flag from the first call
    /// stands; otherwise stats are reset so only this session feeds the history.
    /// </summary>
    public void Listen(bool calibrate = false)
	{
		if (currentMode == Mode.Listen)
		{
            Debug.LogWarning("Already listening - ignoring");
            return;
		}

		calibrateOnStop = calibrate;
		currentMode = Mode.Listen;
        ResetStats();
    }

	/// <summary>
	/// Widens the observed min–max span by calibrationMargin around its midpoint and clamps the
	/// lower bound at 0. For example, min 0.2, max 0.6 and margin 0.3 give r 0.4, mid 0.4 and a
	/// widened span of 0.52, so the range becomes 0.14 to 0.66. If every sample was equal, both
	/// bounds equal mid.
	/// </summary>
	private void CalibrateValueRange(Stats stats)
	{
		var r = stats.max - stats.min;
		var mid = stats.min + r * 0.5f;
		var margin = r * (1.0f + calibrationMargin);

		valueRange.x = Mathf.Max(mid - margin * 0.5f, 0);
		valueRange.y = mid + margin * 0.5f;
	}

	/// <summary>
	/// With useThreshold, leading and trailing samples below 5% of stats.max (0.05 when max is not
	/// positive) are dropped, while quiet samples in the middle stay; a max of 0.8 gives a
	/// threshold of 0.04. If every sample is below the threshold the result is empty, and without
	/// the threshold all recorded samples are copied.
	/// </summary>
	private float[] GetTrimmedHistory(bool useThreshold)
	{
		int start = 0;
		int end = numHistorySamples;
		
		if (useThreshold)
		{
			float threshold = stats.max > 0 ? stats.max * 0.05f : 0.05f;
            while (start < numHistorySamples && history[start] < threshold)
            {
	            start++;
			}
            while (end > start && history[end - 1] < threshold)
            {
	            end--;
			}
		}
		
		float [] newHistory = new float[end - start];
		Array.Copy(history, start, newHistory, 0, newHistory.Length);
		return newHistory;
	}

	/// <summary>
	/// Calibration runs only when Listen was called with calibrate set, and trimming applies only
	/// to volume input. After this, Update keeps pushing bars only under RunOff, and the volume
	/// path then reads 0 because the mode is no longer Listen.
	/// </summary>
	public void Stop()
	{
		if (calibrateOnStop)
		{
			Utility.Math.CalculateStandardDeviation(GetTrimmedHistory(inputSource == Source.VolumeDetector), out stats.average, out stats.deviation);
			UpdateGuidesAndRangeFromStats(stats);
			calibrateOnStop = false;
		}

		currentMode = Mode.Stop;
		SetRangeUIVisibility(true);
	}

	public void UpdateGuidesAndRangeFromStats(Stats stats)
	{
		// valueRange is recalibrated first so the overlay is normalised against the new range.
		CalibrateValueRange(stats);
		UpdateGuideOverlay(stats);
	}
	
	public void SetStats(Stats inStats)
	{
		// Replaces the whole struct without touching history or valueRange.
		stats = inStats;
	}

	/// <summary>
	/// Stops without calibrating, discards the recorded stats and hides the range image.
	/// </summary>
	public void Clear()
	{
        calibrateOnStop = false;
		currentMode = Mode.Stop;
		ResetStats();
		SetRangeUIVisibility(false);
	}

	/// <summary>
	/// Each callback discards any entries not yet consumed and spreads its pitches across the time
	/// since the previous callback: with a 0.2 s gap and 4 pitches they fall due at now, now+0.05,
	/// now+0.10 and now+0.15. On the first callback lastPitchUpdate is 0, so the gap equals
	/// Time.time.
	/// </summary>
	void OnPitchUpdate(List<float> pitchlist, float db)
	{
		var now = Time.time;		
		pitchUpdateGap = now-lastPitchUpdate;
		lastPitchUpdate = now;

		pitchQueue.Clear();
		pitchTimingQueue.Clear();

		var pitchValueGap = pitchUpdateGap / pitchlist.Count;
		if (db < VolumeThreshold)
		{
			pitchQueue.Enqueue(NullValue);
			pitchTimingQueue.Enqueue(now);
		}
		else
		{
			int n = 0;
			foreach (var p in pitchlist)
			{
				if (p > minPitchValue && p < maxPitchValue)
				{
					pitchQueue.Enqueue(p);
					pitchTimingQueue.Enqueue(now + n * pitchValueGap);
				}
				// n advances for rejected pitches too, so accepted ones keep their original time
				// slots.
				n++;
			}
		}
	}

    /// <summary>
    /// On output frames, every queued entry whose time has passed is dequeued and the last one is
    /// kept, so lastSample is the most recent due pitch; when none is due, the previous sample
    /// repeats.
    /// </summary>
    void UpdateSampleFromPitchDetector(bool updateOutput)
    {
	    var pd = PerformanceAnalysisManager.Instance.PitchDetector;
	    if (pd == null)
	    {
            Debug.LogError("Requires PitchDetector");
		    return;
	    }

		if (!updateOutput)
		{
			return;
		}

		var time = Time.time;
		var sample = lastSample;

		if (pitchTimingQueue.Count > 0)
		{
			var nextEvent = pitchTimingQueue.Peek();
			while (nextEvent < time && pitchTimingQueue.Count > 0)
			{
				pitchTimingQueue.Dequeue();
				sample = pitchQueue.Dequeue();
				if (pitchTimingQueue.Count > 0)
				{
					nextEvent = pitchTimingQueue.Peek();
				}
            }
		}
		lastSample = sample;
    }

    /// <summary>
    /// Accumulates one value per frame, reading the detector only while listening and adding 0
    /// otherwise. On the output frame the sum is divided by sampleFrameCount, so frames of 0.2,
    /// 0.4, 0.6, 0.4 and 0.4 give 0.4.
    /// </summary>
    void UpdateSampleFromVolumeDetector(bool updateOutput)
    {
		if (VolumeDetector.Instance == null)
		{
			Debug.LogError("Requires VolumeDetector");
			return;
		}

		var value = currentMode == Mode.Listen ? Mathf.Clamp01(VolumeDetector.Instance.CurrentValue * InputScale) : 0;
		sliceSampleSum += value;

		if (!updateOutput)
		{
			return;
		}

		// average inbetween frames
		lastSample = sliceSampleSum / sampleFrameCount;
		sliceSampleSum = 0;
    }

	float lastSample = 0;
    /// <summary>
    /// sampleFrame counts every frame, and a bar is output when it is a multiple of
    /// sampleFrameCount. Any source other than volume or pitch throws.
    /// </summary>
    public void Update()
	{		
		sampleFrame++;

		bool outputSample = sampleFrame % sampleFrameCount == 0;

        switch (inputSource)
        {
            case Source.VolumeDetector:
            {
				UpdateSampleFromVolumeDetector(outputSample);
                break;
            }
            case Source.PitchDetector:
            {
	            UpdateSampleFromPitchDetector(outputSample);
                break;
            }
            default:
			    throw new Exception("Not supported yet");
        }

        if (!outputSample)
        {
	        return;
        }

		if (currentMode == Mode.Listen && lastSample != NullValue)
        {
            UpdateStatsAndHistory(lastSample);
        }

		// convert to normalised range before pushing into buffer (otherwise certain values may exceed range on re-calibrate)
		var value = lastSample == NullValue ? 0f : Mathf.InverseLerp(valueRange.x, valueRange.y, lastSample);

		// In Stop mode with Freeze, the graph stops scrolling; the other modes keep pushing bars.
		if (currentMode != Mode.Stop || stopBehaviour == StopBehaviour.RunOff)
        {
            circularBuffer.PushBack(value);
			valuesToTexture.SetValues(circularBuffer.ToArray());
        }
	}

	/// <summary>
	/// Min and max track every sample, while history and numSamples stop growing at the array's
	/// capacity.
	/// </summary>
	void UpdateStatsAndHistory(float value)
	{
		stats.min = Math.Min(stats.min, value);
		stats.max = Math.Max(stats.max, value);
		
		if (stats.numSamples >= history.Length)
		{
			return;
		}
		
		history[numHistorySamples++] = value;
		stats.numSamples++;
	}

	/// <summary>
	/// Replaces the live graph with the recorded session stretched or squeezed to graphLength bars.
	/// The bars are normalised with the current valueRange and then smoothed when the window is
	/// above 1. The local history shadows the field.
	/// </summary>
	public void ShowHistory()
	{
		var history = GetTrimmedHistory(inputSource == Source.VolumeDetector);
		var v = new float[graphLength];
		Utility.Math.Resample(in history, ref v);
		
		for (var i = 0; i < v.Length; i++)
		{
			v[i] = Mathf.InverseLerp(valueRange.x, valueRange.y, v[i]);
		}

		if (smoothingWindow > 1)
		{
			float[] smoothed = new float[graphLength];
			Smooth_MovingAverage(in v, ref smoothed, smoothingWindow);
			valuesToTexture.SetValues(smoothed);
		}
		else
		{
			valuesToTexture.SetValues(v);
		}
	}

	/// <summary>
	/// Each bar averages windowSize bars starting at i-half. Positions past either end reuse bar i. A
	/// window of 4 sums bars i-2 to i+1 and divides by 4.
	/// </summary>
	static void Smooth_MovingAverage(in float[] input, ref float[] output, int windowSize = 5)
	{ 
		// half is windowSize / 2 rounded down, so a window of 5 covers bars i-2 to i+2.
		int half = windowSize >> 1;
		int len = input.Length;
		for (int i = 0; i < input.Length; i++)
		{
			// the pixel values mostly > 0, indeed the pixel value of the wag will be iclose to zero
			if (input[i] == 0)
			{
				output[i] = 0;
			}
			// otherwise, do smoothing
			else
			{
				float avg = 0.0f;
				for (int j = i - half; j < i - half + windowSize; j++)
				{
					avg += (j < 0 || j >= len) ? input[i] : input[j];
				}

				output[i] = avg / windowSize;
			}
		}
	}

	enum Mode
	{
		Stop,
		Listen,
		Idle // here just for compatability reasons
	}

	enum RangeDisplayType
	{
		None,
		Peak,
		Average,
		Deviation
	}

	enum Source
	{
		VolumeDetector,
		PitchDetector,
		SineWave
	}

	/// <summary>
	/// min, max and numSamples change while listening; average and deviation are written only by a
	/// calibrating Stop or by SetStats.
	/// </summary>
	[Serializable]
	public struct Stats
	{
		public float average;
		public float max;
		public float min;
		public float deviation;
		public int numSamples;
	}

	enum StopBehaviour
	{
		Freeze,
		RunOff
	}

	void SetRangeUIVisibility(bool state)
	{
		// The range image is shown only when requested and the display type is not None.
		rangeFill.gameObject.SetActive(state && rangeDisplayType != RangeDisplayType.None);
	}

	/// <summary>
	/// Value and range are fractions of the graph holder's height, and the position offset is
	/// value-0.5 of that height. With a height of 200, value 0.5 and range 0.3, the image is 60
	/// tall at y 0.
	/// </summary>
	private void SetRangeUIPosAndSize(float value, float range)
	{
		rangeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, range * graphHolderRect.rect.height);
		rangeRectTransform.anchoredPosition = new Vector2(0f, (value - 0.5f) * graphHolderRect.rect.height);
	}

	/// <summary>
	/// Average and Peak draw a band from offset (0, or 0.5 when mirrored) whose height is the stat
	/// normalised into valueRange. Deviation centres on the average with a height of twice the
	/// deviation over the range span, so a range of 0–1 with deviation 0.1 gives 0.2. On a mirrored
	/// graph, Deviation logs an error and leaves the image as it was.
	/// </summary>
	public void UpdateGuideOverlay(Stats stats)
	{
		float offset = mirrored ? 0.5f : 0.0f;

		switch (rangeDisplayType)
		{
			case RangeDisplayType.None:
				break;
			case RangeDisplayType.Average:
				SetRangeUIPosAndSize(offset, Mathf.InverseLerp(valueRange.x, valueRange.y, stats.average));
				break;
			case RangeDisplayType.Peak:
				SetRangeUIPosAndSize(offset, Mathf.InverseLerp(valueRange.x, valueRange.y, stats.max));
				break;
			case RangeDisplayType.Deviation:
				if (mirrored)
				{
					Debug.LogError("Cannot show deviation on mirrored graph (requires two ranges)");
					break;
				}
				SetRangeUIPosAndSize(Mathf.InverseLerp(valueRange.x, valueRange.y, stats.average),
					stats.deviation * 2.0f / (valueRange.y - valueRange.x));
				break;
		}
	}
}

/// <summary>
/// Wrappers that allocate NativeArrays with the TempJob allocator; the caller must dispose them,
/// and the size-only overload leaves the contents uninitialised, so they must be written before
/// they are read.
/// </summary>
public static class TempJobMemory
{
	public static NativeArray<T> New<T>(IEnumerable<T> e) where T : unmanaged
	{
		return new NativeArray<T>(e.ToArray(), Allocator.TempJob);
	}

	public static NativeArray<T> New<T>(int size) where T : unmanaged
	{
		return new NativeArray<T>(size, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
	}
}

/// <summary>
/// Same as TempJobMemory but with the Persistent allocator, so arrays live until the caller
/// disposes them.
/// </summary>
public static class PersistentMemory
{
	public static NativeArray<T> New<T>(IEnumerable<T> e) where T : unmanaged
	{
		return new NativeArray<T>(e.ToArray(), Allocator.Persistent);
	}

	public static NativeArray<T> New<T>(int size) where T : unmanaged
	{
		return new NativeArray<T>(size, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
	}
}
