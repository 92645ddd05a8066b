/*
 * Counts down from a set number of seconds and shows the remainder in a TextMeshPro label.
 * SetTimer, SetTimerFromState and Seconds only store the value and show it; StartCountdown fixes
 * the end time from it, and Update shows what is left until it runs out, then shows zero and
 * stops.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Used for custom countdown clock UI elements
/// </summary>
public class CountdownClock : MonoBehaviour {

    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private int countdownFromInSeconds;

    [SerializeField]
    private string displayFormat = "mm':'ss";

    [SerializeField]
    private bool stopOnZero = true;

    [SerializeField]
    private bool startOnAwake;

    private bool running;

    private DateTime internalStartTime;

    private DateTime internalEndTime;

    public int Seconds {
        get {
            // Uses the span's Seconds component (0 to 59), not its total; a 90-second countdown
            // reads 30, and before any start it reads 0.
            return (internalEndTime - internalStartTime).Seconds;
        }
        set {
            countdownFromInSeconds = value;
            Set();
        }
    }

    //BS-4260: Passing time in seconds to update the clock.
    public void SetTimer(string time) {
        if (string.IsNullOrEmpty(time)) {
            this.UpdateText(TimeSpan.Zero);
            return;
        }
        // int.Parse throws on text that isn't a whole number.
        countdownFromInSeconds = int.Parse(time);
        Set();
    }

    //BS-4260: Receiving state key to get timer, to set time on clock
    public void SetTimerFromState(string stateKey) {
        string seconds = Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.currentSession.GetState(stateKey);
        if (string.IsNullOrEmpty(seconds)) {
            this.UpdateText(TimeSpan.Zero);
            return;
        }
        countdownFromInSeconds = int.Parse(seconds);
        Set();
    }

    private void Start() {
        text.text = "--:--";

        if (this.startOnAwake) {
            this.StartCountdown();
        }
    }

    private void Set() {
        // With the default format, 90 seconds shows "01:30"; hours are dropped, so 3600 shows
        // "00:00".
        this.UpdateText(TimeSpan.FromSeconds(countdownFromInSeconds));
    }

    public void StartCountdown() {
        internalStartTime = DateTime.Now;
        internalEndTime = internalStartTime.AddSeconds(countdownFromInSeconds);
        running = true;
    }

    public void StopCountdown() {
        running = false;
    }

    private void UpdateText(TimeSpan timespan) {
        text.text = timespan.ToString(this.displayFormat);
    }

    private void Update() {
        if (running) {
            TimeSpan remainingTime = internalEndTime - DateTime.Now;

            // Stays here while the seconds component is zero or more, which lasts until the end
            // time has passed by a full second.
            if (remainingTime.Seconds >= 0) {
                this.UpdateText(remainingTime);
                return;
            }

            // The difference is TimeSpan.Zero, so the label ends at zero.
            this.UpdateText(internalEndTime - internalEndTime);
            running = false;
        }
    }
}
