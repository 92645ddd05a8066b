/*
 * Stores one transcript part: start and end times, duration, speaker ID and text, each kept
 * exactly as passed to the constructor.
 */
using System;

public class Part
{
    public DateTime startTime;
    public DateTime endTime;
    public float duration;
    public string speakerId;
    public string text;

    public Part(DateTime startTime, DateTime endTime, float duration, string speakerId, string text)
    {
        this.startTime = startTime;
        this.endTime = endTime;
        this.duration = duration;
        this.speakerId = speakerId;
        this.text = text;
    }
}
