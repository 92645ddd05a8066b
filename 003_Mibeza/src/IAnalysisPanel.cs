/*
 * The contract each analysis panel meets so the review dialog can initialise it, wire its back
 * button, and read its readiness, icons, grade and statistic.
 */
using UnityEngine;
using UnityEngine.Events;

public interface IAnalysisPanel
{
    void SetCloseAction(UnityAction action, bool actAsAHomePage);
    void Init(Mibeza.AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig);
    Sprite Icon { get; }
    Sprite SelectedIcon { get; }
    bool Ready { get; }
    GameObject gameObject { get; }
    ScoreCriteria.GradeType OverallScore { get; }
    string Statistic { get; }

    /// <summary>
    /// Default body: a panel without its own version reports false, so its button gets no criterion
    /// status handling.
    /// </summary>
    public bool UsesWebResponse()
    {
        return false;
    }
}
