/*
 * Scrolls an autocue ScrollRect downwards while a recording runs, at a speed the user can raise or
 * lower through AutocueController commands. Recording start and stop events toggle scrolling.
 * Update moves the vertical scrollbar each frame unless the app is soft-paused.
 */
using Mibeza;
using UnityEngine;
using UnityEngine.UI;

public class TVAutocue : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollView;
    [SerializeField] private bool autoScroll;
    [SerializeField] private float minSpeed = 0.005f;
    [SerializeField] private float maxSpeed = 0.01f;
    [SerializeField] private float defaultSpeed = 0.003f;
    [SerializeField] private float speedChange = 0.001f;
    [ReadOnlyAttribute, SerializeField] private float currentSpeed;

    /// <summary>
    /// Scrollbar value 1 is the top, and scrolling works down towards 0. Stopping keeps the
    /// position, so a restart resumes where it left off.
    /// </summary>
    private float scrollPos = 1;

    void Start()
    {
        currentSpeed = defaultSpeed;
    }

    private void OnEnable()
    {
        RecordingSequence.RecordingStarted += StartAutoScrolling;
        RecordingSequence.RecordingStopped += StopAutoScrolling;
        AutocueController.ControllerCommand += ProcessControllerCommand;
    }

    private void OnDisable()
    {
        RecordingSequence.RecordingStarted -= StartAutoScrolling;
        RecordingSequence.RecordingStopped -= StopAutoScrolling;
        AutocueController.ControllerCommand -= ProcessControllerCommand;
    }

    public void StartAutoScrolling()
    {
        autoScroll = true;
    }

    public void StopAutoScrolling()
    {
        autoScroll = false;
    }

    public void ProcessControllerCommand(string command)
    {
        if (command == "up")
            SpeedUp();
        if (command == "down")
            SlowDown();
    }

    public void SpeedUp()
    {
        // The check comes before the add, so the speed can end up one step past maxSpeed. With the
        // defaults it starts at 0.003, below minSpeed, so SlowDown does nothing until SpeedUp
        // lifts it past 0.005.
        if (currentSpeed  < maxSpeed)
        {
            currentSpeed += speedChange;
        }
    }

    public void SlowDown()
    {
        if (currentSpeed > minSpeed)
        {
            currentSpeed -= speedChange;
        }
    }

    void Update()
    {
        if (autoScroll && !AppSettings.SoftPaused)
        {
            // At 0.003 the full scroll takes about 333 s. The stored position is written every
            // frame, which overrides any manual drag.
            scrollPos = Mathf.Clamp01(scrollPos - Time.deltaTime * currentSpeed);
            scrollView.verticalScrollbar.value = scrollPos;
        }
    }
}
