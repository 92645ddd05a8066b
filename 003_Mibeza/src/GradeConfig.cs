/*
 * Pairs a grade's score range with its feedback texts keyed by string.
 */
using System.Collections.Generic;

public class GradeConfig
{
    public AudioVisualiserLabel.MinMax range;
    public Dictionary<string, string> feedback;
}
