/// <summary>
/// The type of analysis, used to categorize analysis outputs based on the underlying assessment used.
/// </summary>
public enum AnalysisPanelType
{
    BodyLanguage, // Gaze, Fillers, Gestures, BodyLanguage
    PhraseDetection, // Custom cloud function
    Articulation, // Microsoft Pronunciation Assessment
    FillerWords, // Gaming.AI
    EyeContact, // Gaze
    NameUse, // Custom cloud function
    Emotion, // Custom cloud function
    PowerPose,
    HeadMovement, // Gestures + Fillers
    HandMovement,
    /// <summary>
    /// Pinned to 11, so 10 is unused and the members that follow continue from 12. Keep these
    /// numbers when adding or reordering members.
    /// </summary>
    ResponseDuration = 11,
    PitchIntonation, // Custom cloud function (deprecated)
    GroupEyeContact,
    MicrophoneVolumeAverage,
    LLMFeedback, // OpenAI
    LLMModelAnswer, // OpenAI
    WordCount,
    MultipleBucketsAnalysis,
    StateScore,
    LLMBreakdownCAR,
    LLMBreakdownSTAR,
    LLMChatAnalysis,
    Transcript,
    StateWordCloud
}
