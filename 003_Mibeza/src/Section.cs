using System;

// A section shown in the report
// Includes Progress, Transcript and Assessments
public class Section
{
    /// <summary>
    /// Any of these may be absent. GetAssessmentByID needs assessments to be non-null.
    /// </summary>
    public string id; // Section ID

    public Progress progress; // Progress tracked for this section
    public Assessment[] assessments; // Assessment supported by this section
    public Transcript transcript; // Transcript supported by this section
    public Assessment GetAssessmentByID(string assessmentID)
    {
        // Returns the first assessment with that ID, or null.
        foreach (Assessment assessment in assessments)
        {
            if (assessment.id == assessmentID)
            {
                return assessment;
            }
        }

        return null;
    }
}
