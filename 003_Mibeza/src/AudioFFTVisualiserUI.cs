/*
 * Drives a bar visualiser from microphone audio: each frame it reads the newest samples from the
 * BSMicrophone recording clip, transforms them, keeps the bins inside frequencyRange with a
 * falling peak hold, resamples them to numBars values and passes those to ValuesToTexture.
 * OnEnable creates the buffers and the transform through InitFFT, and Update depends on them.
 */
using Mibeza.Utility;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using Mibeza;

[RequireComponent(typeof(ValuesToTexture))]
public class AudioFFTVisualiserUI : MonoBehaviour
{
	public int numBars = 64;

	[Tooltip("Scale the incoming values to make the bars look bigger")]
	[SerializeField, Range(0, 20)] float valueScale = 1;

	[Tooltip("This is used in the spectrum analysis to adjust the rate the peak values fade")]
	[Range(0, 1)] public float peakDamping;

	[UnityEngine.Serialization.FormerlySerializedAs("minMaxRange")]
	[SerializeField] Vector2 frequencyRange = new(0, 1200);

	[SerializeField] int FFTWidth = 1024;

	[Header("References")]
	[Tooltip("Ref to the component responsible for sending this to a shader")]
	[SerializeField] ValuesToTexture valuesToTexture;

	private float[] sampleBuffer;
	private float[] outputValues;
	private float[] visibleSpectrumValues;
	private bool listening;

	private IDft fft;
	private int bottomBin;
	private int topBin;

	private void InitFFT()
	{
		sampleBuffer = new float[FFTWidth * 2];
		fft = new BurstFft(FFTWidth);
		SetVisibleBins();
	}

	public void OnValidate() => SetVisibleBins();

	private void SetVisibleBins()
	{
		float sampleRate = 16000; // SpeechSDK records at 16 KHz.
		// With FFTWidth 1024 each bin spans 15.625 Hz, so the default 0–1200 Hz range gives
		// bottomBin 0 and topBin ceil(76.8) = 77.
		float freqBinWidth = sampleRate / FFTWidth;

		bottomBin = (int)Mathf.Floor(frequencyRange.x / freqBinWidth);
		topBin = (int)Mathf.Ceil(frequencyRange.y / freqBinWidth);

		visibleSpectrumValues = new float[topBin - bottomBin];
		outputValues = new float[numBars];
	}

	public void StartListening() => listening = true;

	public void StopListening() => listening = false;

	private void OnEnable()
    {
		if (valuesToTexture == null)
		{
			valuesToTexture = GetComponent<ValuesToTexture>();
		}

		InitFFT();
	}

	private void OnDisable()
	{
		listening = false;
	}

	private void Update()
	{
		// Per-frame fall of a held peak: peakDamping 0 drops a bar by 1 per second, and 1 holds
		// it.
		float decay = Mathf.Lerp(1, 0, peakDamping) * Time.deltaTime;
		if (listening && Singleton<BSMicrophone>.Instance.IsRecording())
		{
			// Reads FFTWidth*2 samples ending at the current record position, or from sample 0
			// early in a recording.
			Singleton<BSMicrophone>.Instance.RecordingClip.GetData(sampleBuffer, Mathf.Max(0, Singleton<BSMicrophone>.Instance.GetPosition() - FFTWidth * 2));
			NativeArray<float> sampleBufferNativeArray = TempJobMemory.New(sampleBuffer);
			fft.Transform(sampleBufferNativeArray);
			var spectrum = fft.Spectrum.ToArray();
			for (int i = 0; i < visibleSpectrumValues.Length; i++)
            {
				// A bin jumps up to a louder scaled value at once but falls only by decay.
				visibleSpectrumValues[i] = Mathf.Clamp01(
					Mathf.Max(spectrum[i + bottomBin] * valueScale, visibleSpectrumValues[i] - decay)
				);
            }
			sampleBufferNativeArray.Dispose();
		}
		else
		{
			for (int i = 0; i < visibleSpectrumValues.Length; i++)
			{
				visibleSpectrumValues[i] = Mathf.Clamp01(visibleSpectrumValues[i] - decay);
			}
		}

		Math.Resample(in visibleSpectrumValues, ref outputValues);
		valuesToTexture.SetValues(outputValues);
	}
}
