/*
 * Stores a transcript as speakers plus parts; AddTranscript always appends the part but registers
 * a speaker only the first time its ID appears.
 */
using System.Collections.Generic;

public class Transcript
{
    public List<Speaker> speakers = new List<Speaker>();
    public List<Part> parts = new List<Part>();

    public const string USER = "user";

    public void AddTranscript(Speaker speaker, Part part)
    {
        AddSpeaker(speaker);
        parts.Add(part);
    }

    public string GetSpeakerName(string speakerId)
    {
        if (speakers == null || speakers.Count == 0)
        {
            return "not_found";
        }

        foreach (var speaker in speakers)
        {
            if (speaker.speakerId == speakerId)
            {
                return speaker.name;
            }
        }

        // An empty speaker list gives "not_found", and a missing ID gives "not_found: " plus that
        // ID.
        return "not_found: " + speakerId;
    }

    private void AddSpeaker(Speaker speaker)
    {
        foreach (var listSpeaker in speakers)
        {
            // The first speaker added for an ID keeps its name, and later ones with the same ID
            // are dropped.
            if (listSpeaker.speakerId == speaker.speakerId) return;
        }

        speakers.Add(speaker);
    }
}
