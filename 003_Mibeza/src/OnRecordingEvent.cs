/*
 * Relays the static recording sequence events to inspector-assigned UnityEvents, so scene objects
 * can react to recording initialised, started and stopped without code.
 */
using UnityEngine;
using UnityEngine.Events;
using Mibeza;

public class OnRecordingEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent onRecordingStartEvents;
    [SerializeField] private UnityEvent onRecordingStopEvents;
    [SerializeField] private UnityEvent onRecordingInitialisedEvents;

    /// <summary>
    /// The events are static, so each subscription must be removed in OnDisable; otherwise the
    /// delegates keep calling this component after it is disabled or destroyed.
    /// </summary>
    private void OnEnable()
    {
        RecordingSequence.RecordingStarted += OnRecordingStart;
        RecordingSequence.RecordingStopped += OnRecordingStop;
        RecordingSequence.RecordingInitialised += OnRecordingInitialised;
    }

    private void OnDisable()
    {
        RecordingSequence.RecordingStarted -= OnRecordingStart;
        RecordingSequence.RecordingStopped -= OnRecordingStop;
        RecordingSequence.RecordingInitialised -= OnRecordingInitialised;
    }

    private void OnRecordingInitialised()
    {
        onRecordingInitialisedEvents?.Invoke();
    }

    private void OnRecordingStart()
    {
        onRecordingStartEvents?.Invoke();
    }

    private void OnRecordingStop()
    {
        onRecordingStopEvents?.Invoke();
    }
}
