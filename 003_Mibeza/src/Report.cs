/*
 * Holds a submission report with its sections of assessments, and looks up or counts assessments
 * across all sections.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class Report
{
    public string account;
    public DateTime created;
    public string contentId;
    public string assignmentId;
    public string unitId;
    public string userId;
    public string customisationId;
    public string platform;
    public int schemaVersion;
    public string title;
    public string description;
    public string locale;
    public Dictionary<string, object> meta;
    public Section[] sections;
    public string id;
    public string endUserId;
    public string classId;
    public Assessment GetAssessmentByID(string assessmentID)
    {
        // Sections are searched in order, and the first section holding the ID wins; null comes
        // back when none does.
        foreach (Section section in sections)
        {
            Assessment assessment = section.GetAssessmentByID(assessmentID);

            if (assessment != null)
            {
                return assessment;
            }
        }

        return null;
    }
    public int GetTotalAssessmentCount
    {
        get
        {
            int totalCount = 0;

            // Sums the assessment arrays of every section; for example, sections with 3 and 4
            // assessments give 7.
            foreach (Section section in sections)
            {
                totalCount += section.assessments.Length;
            }
            return totalCount;
        }
    }
}
