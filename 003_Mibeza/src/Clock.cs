/*
 * Shows the current time or, when fakeTime is set, a clock that starts at fakeStartTime and
 * advances with game time since Start.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Used for custom digital clock UI elements
/// </summary>
public class Clock : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private string displayFormat = "hh:mm:ss";

    public bool fakeTime = true;
    [UnityEngine.Serialization.FormerlySerializedAs("displayTime")]
    public string fakeStartTime;

    private float startTime;
    private DateTime clockTime;

    private void Start() {
        startTime = Time.time;
        if (fakeTime) {
        	clockTime = DateTime.Parse(fakeStartTime);
        }
    }

    void Update() {
        // E.g. fakeStartTime "14:00:00" after 90 s of Time.time shows "02:01:30", since hh is a
        // 12-hour hour.
        DateTime time = fakeTime ? clockTime.AddSeconds(Time.time - startTime) : DateTime.Now;
        text.text = time.ToString(displayFormat);
    }
}
