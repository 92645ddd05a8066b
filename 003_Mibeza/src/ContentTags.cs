/// <summary>
/// Holds a fixed, publicly writable static array of fourteen camelCase content tag names.
/// </summary>
public static class ContentTags
{
    public static string[] tags = new string[]
    {
        "activeListening",
        "nonVerbals",
        "adaptability",
        "storytelling",
        "interviewSkills",
        "problemSolving",
        "collaboration",
        "selfAwareness",
        "supportingOthers",
        "empathy",
        "persuasiveArguments",
        "conflictResolution",
        "verbalDelivery",
        "composure"
    };
}
