/*
 * Holds one assessment result: its status, type and ID, a score with its bounds, grade
 * identifiers, feedback text and free-form metadata.
 */
using System.Collections.Generic;

public class Assessment
{
    public Status status;
    public string id;
    public AssessmentType type;

    public int score;
    public int minScore;
    public int maxScore;

    public string gradeType;
    public string gradeId;

    // FEEDBACK
    public string title;
    public string feedback;
    public string gradeText;
    public Dictionary<string, object> meta;
}
