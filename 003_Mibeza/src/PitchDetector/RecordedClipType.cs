/*
 * Labels for a recorded clip. NONE is 0, so a default value means the clip has not been
 * classified.
 */
namespace PitchDetector
{
    public enum RecordedClipType
    {
        NONE,
        NORMAL,
        MONOTONOUS,
        EXPRESSIVE
    }
}
