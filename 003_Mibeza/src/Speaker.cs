/// <summary>
/// Pairs a speaker ID with a display name, which Transcript looks up by ID.
/// </summary>
public class Speaker
{
    public string speakerId;
    public string name;
    
    public Speaker(string speakerId, string name)
    {
        this.speakerId = speakerId;
        this.name = name;
    }
}
