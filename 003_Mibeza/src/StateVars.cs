/// <summary>
/// String keys for state variables shared across the app, covering surveys, the selected
/// customisation, roleplay settings, the environment name and avatar names. Several constant names
/// differ from their values, e.g. SELECTED_CUSTOMISATION_ID holds "CUSTOMISATION_ID", so code must
/// use the constants rather than their names to match stored keys.
/// </summary>
public class StateVars
{
    public const string SURVEYS = "SURVEYS";
    public const string USER_REQUESTED_FINISH = "USER_REQUESTED_FINISH";
    public const string SELECTED_CUSTOMISATION_ID = "CUSTOMISATION_ID";
    public const string SELECTED_CUSTOMISATION_TITLE = "CUSTOMISATION_TITLE";
    public const string SELECTED_CUSTOMISATION_DESCRIPTION = "CUSTOMISATION_DESCRIPTION";
    public const string SELECTED_CUSTOMISATION_INSTRUCTION = "CUSTOMISATION_INSTRUCTION";
    public const string SELECTED_CUSTOMISATION_SUBMISSION_MANDATORY = "CUSTOMISATION_SUBMISSION_MANDATORY";
    public const string SELECTED_CUSTOMISATION_CONTENT = "CUSTOMISATION_CONTENT";
    public const string SELECTED_CUSTOMISATION_DIFFICULTY = "CUSTOMISATION_DIFFICULTY";
    public const string SELECTED_CUSTOMISATION_LENGTH = "CUSTOMISATION_LENGTH";
    public const string SELECTED_CUSTOMISATION_TEMPLATE = "CUSTOMISATION_TEMPLATE";
    public const string ROLEPLAY_ENVIRONMENT = "ROLEPLAY_ENVIRONMENT";
    public const string ROLEPLAY_AVATAR = "ROLEPLAY_AVATAR";
    public const string ROLEPLAY_CHAT_PROMPT = "ROLEPLAY_CHAT_PROMPT";
    public const string ROLEPLAY_DESCRIPTION = "ROLEPLAY_DESCRIPTION";
    public const string ROLEPLAY_ANALYSIS_PROMPT = "ROLEPLAY_ANALYSIS_PROMPT";
    public const string ROLEPLAY_VOICE_EMOTION_STATE = "ROLEPLAY_VOICE_EMOTION_STATE";

    /// <summary>
    /// The value reads EMOTIONAL_INTENSITY while the constant name reads INTENSITY.
    /// </summary>
    public const string ROLEPLAY_VOICE_EMOTION_INTENSITY_STATE = "ROLEPLAY_VOICE_EMOTIONAL_INTENSITY_STATE";

    //emotion state variables
    public const string LLM_GENERATED_FACIAL_EMOTION_STATE = "LLM_GENERATED_FACIAL_EMOTION_STATE";
    
    public const string ENVIRONMENT_NAME = "ENVIRONMENT_NAME";

    //list of all avatars in the story
    public const string AVATARS_LIST = "AVATARS_LIST";

    /// <summary>
    /// Builds a per-avatar key from an index, e.g. 2 gives "AVATAR_2_NAME".
    /// </summary>
    public static string SET_AVATAR_NAME(int index)
    {
        string SET_AVATAR_NAME = "AVATAR_{0}_NAME";
        return string.Format(SET_AVATAR_NAME, index);
    }
}
