/*
 * Global enums and interfaces declared outside any namespace, shared across the app. The enums
 * give common names for commands, metrics, grades, score criteria and status. The interfaces are
 * contracts for recording, tracking, pausing, spectrum analysis and the PDA journal device. None
 * of these types holds state, so each implementer supplies the behaviour behind its interface.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

public enum Command
{
    RecordingStart,
    RecordingStop,
    RecordingSkip,
    ScoreUp,
    ScoreDown,
    Reset,
    Pause,
    Play,
    Resume,
    CloseApplicationUIPanel,
    OpenVRMenu,
    OpenJournal,
    OpenCheckpoints,
    Forward,
    Rewind,
    LeaveModule,
    Click,
    Select,
    QuitApp,
    ObservationNeutral,
    ObservationPositive,
    ObservationNegative,
    Cancel,
    Submit,
    Left,
    Right,
    Up,
    Down,
    Next,
    ReadText,
    MagnifierToggle,
    SkipNode
}

public enum GazeCaptureType
{
    HeadTracking,
    EyeTracking
}

/// <summary>
/// NotProcessed and None come after the three ranked grades. A numeric comparison orders Poor &lt;
/// Good &lt; Excellent, but it also places both non-grade states above Excellent.
/// </summary>
public enum Grade
{
    Poor,
    Good,
    Excellent,
    NotProcessed,
    None
}

/// <summary>
/// Transform takes an input buffer and exposes its result through Spectrum. Both are NativeArray,
/// so each allocation must be disposed by whoever owns it, and this interface does not say which
/// side owns Spectrum.
/// </summary>
public interface IDft
{
    NativeArray<float> Spectrum { get; }

    void Transform(NativeArray<float> input);
}

public interface IIdentifiable
{
    string ID { get; }
}

public interface INotifyOnComplete
{
    void RegisterOnCompleteHandler(Action<bool> handler);
}

public interface IPDA
{
    bool JournalAvailable { get; set; }

    void OpenPdaDevice();
    void ClosePdaDevice();
    void NewJournalArticleNotification();
    void UpdateTotalUnread();
    void ShowReminder();
    void HideReminder();
    bool IsOpen();
}

/// <summary>
/// Soft and hard pause arrive through separate calls, each with its own on/off flag, so an
/// implementer can be in both states at once.
/// </summary>
public interface IPausable
{
    void OnSoftPauseStateChange(bool state);
    void OnHardPauseStateChange(bool state);
}

public interface IPlayerRecorder
{
    void StartRecording();
    void StopRecording();
    void PrepareForPlayback();
    void SaveRecording(string path);
    void LoadRecording(string path);
    void StartPlayback();
    void StopPlayback();
    void CleanUpAfterPlayback();
    bool IsPlaying();
    void TrimEnd(float f);
    void LoadRecordingFromJSON(string motionData);
}

public interface ISlidePopulator
{
    void Populate(ScriptableObject activityObject);
}

public interface ITracker
{
    void StartTracking();
    void PauseTracking();
    void ResumeTracking();
    void StopTracking();
}

public interface IVUMeter
{
    void SetLevel(float level);
}

/// <summary>
/// Member names mix lower case with Neutral and chat_positive. Enum.Parse without ignoreCase
/// matches the exact spelling only, so "neutral" would not parse.
/// </summary>
public enum LLMEmotion
{
    angry,
    cheerful,
    excited,
    friendly,
    hopeful,
    sad,
    shouting,
    terrified,
    unfriendly,
    chat,
    Neutral,
    chat_positive
}

public enum LLMMessageType
{
    chat,
    tip
}

public enum LLMUsage
{
    None,
    Optional,
    Required
}

public enum MetricType
{
    Transcript,
    Gaze,
    FillerAnalysis,
    HandMovement,
    VoicePitch,
    VoiceVolume,
    BodyLanguage
}

[Serializable]
public enum ObservationRoundType
{
    Spotting,
    Playback
}

public enum PercentageType
{
    Absolute,
    Relative
}

/// <summary>
/// Values are explicit and 11 is skipped, so MicrophoneVolumeParticipation is 12 and no member has
/// the value 11. Because the numbers are explicit, reordering members leaves their values
/// unchanged.
/// </summary>
public enum ScoreCriteriaType
{
    NameUseCount = 0,
    EyeContactTime = 1,
    Semantic = 2,
    ResponseDuration = 3,
    OpenBodyLanguage = 4,
    PhraseCount = 5,
    FillerWordFrequency = 6,
    WordSpeed = 7,
    HandMovementIntensity = 8,
    PowerPose = 9,
    HeadMovement = 10,
    MicrophoneVolumeParticipation = 12,
    Pitch = 13,
    GroupEyeContact = 14,
    MicrophoneVolumeAverage = 15,
    LLMFeedback = 16,
    LLMModelAnswer = 17,
    WordCount = 18,
    MultiBucketsCount = 19,
    StateScore = 20,
    LLMBreakdownCAR = 21,
    LLMBreakdownSTAR = 22,
    LLMChatAnalysis = 23,
    Transcript = 24,
    StateWordCloud = 25
}

public enum Status
{
    Ok,
    NotProcessed,
    Failed
}

public enum TTSProvider
{
    Azure,
    ElevenLabs,
    OpenAI
}

/// <summary>
/// In default(TaggedValues), tags is a null list rather than an empty one.
/// </summary>
[Serializable]
public struct TaggedValues
{
    public string key;
    public List<string> tags;
}
