/*
 * Averages the microphone peak level over every frame while detection is enabled; StartTracking
 * clears the running sums, Pause and Resume only gate the per-frame accumulation, and
 * DetectionResult divides total by frame count whenever asked.
 */
using UnityEngine;
using Mibeza.Utility;

public class ParticipationDetection : MonoBehaviour, ITracker
{
    public bool DetectionEnabled => detectionEnabled;

    [ReadOnly]
    public bool volumeDetection = false;

    private bool detectionEnabled;
    private float microphoneRecordingCount = 0;
    private float microphoneLevelTotal = 0;

    private void ResetDetection()
    {
        microphoneLevelTotal = 0f;
        microphoneRecordingCount = 0;
    }
    
    public float DetectionResult()
    {
        // Float division, so with no frames sampled this is 0/0 and yields NaN instead of
        // throwing; peaks of 0.2 and 0.4 over two frames give 0.3.
        var result = microphoneLevelTotal / microphoneRecordingCount;
        
        BSLogger.Log($"Detection result, microphoneLevelTotal = {microphoneLevelTotal} microphoneRecordingCount = {microphoneRecordingCount} = {result}", BSLogger.LogClassification.Info);
        
        return result;
    }

    public void Update()
    {
        if (!detectionEnabled) return;
        microphoneLevelTotal += Singleton<BSMicrophone>.Instance.PeakMicLevel;
        microphoneRecordingCount++;
    }

    public void StartTracking()
    {
        ResetDetection();
        detectionEnabled = true;
    }

    public void PauseTracking() => detectionEnabled = false;

    public void ResumeTracking() => detectionEnabled = true;

    public void StopTracking() => detectionEnabled = false;
}
