/// <summary>
/// String names for a shortcuts action map and its three actions.
/// </summary>
public class ShortcutsControls
{
    public const string actionMapName = "shortcuts";
    public const string rewindAction = "rewind";
    public const string fastForwardAction = "fastForward";
    public const string skipAction = "skip";
}
