using UnityEngine;
using Mibeza;
using Mibeza.Utility;

/* Overview
 * 
 * This script stores the configuration of an analysis panel. See more information on documentation about the different panels.
 */

[System.Serializable]
public class AnalysisPanel
{
    public string id;
    [Tooltip("The panels can be displayed on pages, if there is no pageID, the panel will be added to the generic category.")]
    public string pageID;
    public AnalysisPanelType type;

    public string[] usingScoreCriterias;

    // User LLM feedback
    public bool useLLMFeedback;
    public string LLMFeedbackID;

    // UI override color on the button - if switched off will use the PD/Analysis override color or the default
    public bool colorOverride;
    public Color buttonTintColor;
    public Color barColor;

    public bool hideGradeTitles;
    public bool hideStatsText;
    public bool hideBar;
    /// <summary>
    /// The ID can hold session-state placeholders, so it is resolved against the current session.
    /// </summary>
    public string GetId()
    {
        return Mustache.Replace(id, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
    }
}
