using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using Permission = UnityEngine.Android.Permission;

/// <summary>
/// Used to demo pitch detection with microphone input
/// Displays the pitches to a text canvas
/// </summary>
public class MicrophoneDemo : MonoBehaviour
{
    private class PitchTime
    {
        public float pitch;
        public float dt;

        public PitchTime(float pitch, float dt)
        {
            this.pitch = pitch;
            this.dt = dt;
        }
    }

    /// <summary>
    /// The pitch detection manager will supply pitch detection events
    /// Here we register with it
    /// </summary>
    public PitchDetector.MicrophonePitchDetector detector;

    /// <summary>
    /// A text mesh object where the resulting pitch frequency will be output
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI pitchValue;

    void Awake()
    {
        // App has not been authorised with permissions, so request them
        if (Permission.HasUserAuthorizedPermission(Permission.Microphone) is false)
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }
    }

    /// <summary>
    /// Only warns; the component keeps running without a detector.
    /// </summary>
    void Start()
    {
        if (detector == null)
        {
            Debug.LogWarning("Pitch detector not set in MicrophoneDemo");
            return;
        }
    }

    /// <summary>
    /// This will log the pitch
    /// </summary>
    /// <param name="pitchList">The measured pitches in hertz</param>
    public void LogPitch(List<float> pitchList, int samples, float db)
    {
        // Called before the average, so the shown value is the mean of whatever HerzToMidi leaves
        // in the list, not the raw hertz.
        PitchDetector.RAPTPitchDetectorExtensions.HerzToMidi(pitchList);

        if (pitchList.Count > 0)
        {
            var val = pitchList.Average();
            pitchValue.text = val.ToString();
        }
    }
}
