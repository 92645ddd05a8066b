/// <summary>
/// Holds the per-assessment configurations, each with its score and grade ranges.
/// </summary>
public class ReportConfig
{
    public AssessmentConfig[] assessmentConfig;
}
