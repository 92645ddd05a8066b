/*
 * Holds section progress: completed and total counts, a duration and checkpoint names.
 */
using System;

public class Progress
{
    public int completed;
    public int total;
    public float duration;
    public string[] checkpoints;
}
