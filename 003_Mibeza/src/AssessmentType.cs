/// <summary>
/// Enum that denotes which type of assessment is used.
/// Each assessment measures different but overlapping aspects of user performance.
/// We can pass in a variety of modifiers to create different analysis outputs.
/// </summary>
public enum AssessmentType
{
    /// <summary>
    /// Values are implicit from 0 in order, so reordering changes every later number.
    /// </summary>
    LLM,
    Keyword,
    Gaze,
    Fillers,
    Gestures,
    BodyLanguage,
    VocalVolume,
    VocalPitch,
    Length,
    WordsPerMinute,
    HandMovement,
}
