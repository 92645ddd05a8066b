/*
 * Holds the settings of a recording node as an asset: the response time limit, per-language
 * interjection clips, camera instructions for each phase, fades and framing flags. It also holds a
 * RecordingTakes container for the user's takes. RecordingTakes keeps the takes in a list and
 * finds them by linear id match. One add overload appends without checking, while the other
 * replaces a take that has the same id.
 */
using UnityEngine;
using System.Collections.Generic;
using Mibeza.LLM;
using Mibeza;

/// <summary>
/// This class represents the contents of the RecordingNode for a given Scenario
/// </summary>
[CreateAssetMenu(fileName = "RecordingData", menuName = "Mibeza/RecordingData")]
public class RecordingData : ScriptableObject, IIdentifiable
{
    /// <summary>
    /// Exposes the serialized id through IIdentifiable.
    /// </summary>
    public string ID => id;
    [SerializeField] string id = "";

    public float maxResponseTime = 180;

    [System.Serializable]
    public class InterjectionAudioData
    {
        public string languageCode;
        public List<AudioClip> audioClips = new List<AudioClip>();
    }

    /// <summary>
    /// Holds one entry per language code, each with its own list of clips.
    /// </summary>
    public List<InterjectionAudioData> interjectionAudioData = new List<InterjectionAudioData>();

    public string intendedWatcherAvatar;

    public bool showReminders;

    [Tooltip("Mobile Only - allows user to look around using the mobile gyro")]
    [System.Obsolete][HideInInspector] public bool gyroWindow;

    public string remindersAnchor;

    public CameraInstruction recordCameraInstruction;

    public CameraInstruction postRecordCameraInstruction;

    public CameraInstruction postPlaybackCameraInstruction;

    public bool skipFraming;

    [ReadOnly] public RecordingTakes recordingTakeData;

    public float recordingFOV = 60f;

    public bool postPlaybackCameraRest = true;

    public bool fadeIn = true;

    public bool fadeOut = true;

    public bool lookAtUser = true;

    [Tooltip("Clear the recording data when user enters the recording node")] public bool clearRecordingTakesBeforeRecording = true;
}

/// <summary>
/// This class represents all recording takes uploaded by the user when playing through the RecordingNode for a given Scenario
/// </summary>
[System.Serializable]
public class RecordingTakes
{
    [System.Serializable]
    public class RecordingTake
    {
        public string id;
        public AudioClip audioRecording;
        public CaptureSession motion;
        public AnalysisData analysisData;
        public string recordedAvatarName;
        public VoiceMetadata voiceRecording;
        public SlideTimingsSession slideTimingsSession;
        /// <summary>
        /// The null-conditional makes this false when the session or its list is missing, as well
        /// as when the list is empty.
        /// </summary>
        public bool HasSlideTimings => slideTimingsSession?.slideTimings != null && slideTimingsSession.slideTimings.Count > 0;
    }

    public List<RecordingTake> recordings = new List<RecordingTake>();

    public RecordingTake GetRecording(string id) => GetRecordingByID(id);

    /// <summary>
    /// Dereferences the lookup result directly, so an unknown id logs an error and then throws
    /// NullReferenceException. The same holds for GetMotion and GetSlideTimings.
    /// </summary>
    public AudioClip GetAudio(string id) => GetRecordingByID(id).audioRecording;

    public CaptureSession GetMotion(string id) => GetRecordingByID(id).motion;

    public SlideTimingsSession GetSlideTimings(string id) => GetRecordingByID(id).slideTimingsSession;

    /// <summary>
    /// Always appends and never checks ids. A second take with an existing id is stored, but
    /// lookups return the earlier one, because they stop at the first match.
    /// </summary>
    public void AddRecording(string _id, AudioClip _audioRecording, CaptureSession _motion, SlideTimingsSession _slideTimingsSession = null)
    {
        recordings.Add(new RecordingTake { id = _id, audioRecording = _audioRecording, motion = _motion, slideTimingsSession = _slideTimingsSession });
    }

    public void AddRecording(RecordingTake take)
    {
        // Replacing at the found index keeps the take's position in the list. Only an unseen id
        // grows the list.
        int index = recordings.FindIndex(t => t.id == take.id);

        if (index == -1)
        {
            recordings.Add(take);
        }
        else
        {
            recordings[index] = take;
        }
    }

    public void ClearRecordings()
    {
        recordings.Clear();
    }

    /// <summary>
    /// Removes only the first take with a matching id. Any later duplicates remain.
    /// </summary>
    public void ClearRecording(string id)
    {
        for (int i = 0; i < recordings.Count; i++)
        {
            if (recordings[i].id == id)
            {
                recordings.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Helper method to iterate over the list and do a ID match
    /// </summary>
    RecordingTake GetRecordingByID(string id)
    {
        // Returns the first take in list order whose id matches.
        foreach (RecordingTake take in recordings)
        {
            if (take.id == id)
            {
                // found match
                return take;
            }
        }

        Debug.LogError("cannot find recording with id: " + id);
        return null;
    }
}
