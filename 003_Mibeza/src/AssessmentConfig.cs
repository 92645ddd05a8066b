/*
 * Describes an assessment's setup: its type, string parameters, overall score range and named
 * grade ranges.
 */
using System.Collections.Generic;

public class AssessmentConfig
{
    public string id;
    public AssessmentType type;
    public Dictionary<string, string> parameters;
    public AudioVisualiserLabel.MinMax scoreRange;
    public Dictionary<string, GradeConfig> gradeRanges;
}
