/*
 * Configures one observation round as an editor-created asset. It holds button and popup options,
 * lives and replay settings, and the list of observations. It finds observations by key and scores
 * the round as one point for each correctly observed observation, out of the total count.
 */
using UnityEngine;
using Mibeza.Utility;

[CreateAssetMenu(
    fileName = "ObservationRound",
    menuName = "Mibeza/ObservationRound",
    order = 1)]
public class ObservationRound : ScriptableObject
{
    public enum ReplayResponse
    {
        Popup,
        Script,
        ScriptAndPopup
    }

    public enum PopupDisplayOptions
    {
        Icon,
        Text
    }

    [System.Serializable]
    public struct CategorisedOptions
    {
        [Tooltip(
            "Custom icons for buttons - text is at the translation path: observationID/observationUI/leftbutton/text or observationID/observationUI/rightbutton/text")]
        public PopupDisplayOptions popupDisplayOptions;
        public Sprite leftIcon;
        public Sprite rightIcon;
    }

    public bool categorised;
    public bool showNeutralButton;
    public bool useLives;
    public int roundLives;
    public bool correctAfterRewatch;
    public bool visibleOnScreen;
    [Tooltip("popup that appears before the analysis panel - see observation ILO. Enables option in node")]
    public bool preAnalysisPopup;
    public CategorisedOptions categorisedOptions;

    [Header("Observations")]
    public Observation[] observations;

    [Header("Response")]
    public ReplayResponse replayResponse;

    /// <summary>
    /// Scans in array order and returns the first observation whose key equals id, or null when
    /// none matches.
    /// </summary>
    public Observation GetObservation(string id)
    {
        for (int i = 0; i < observations.Length; i++)
        {
            if (observations[i].key == id)
            {
                return observations[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Adds one point for each observation whose UserCorrectlyObserved returns true. For example,
    /// with 5 observations and 3 correct, it returns 3 against a MaxScore of 5.
    /// </summary>
    public int CurrentScore()
    {
        int score = 0;
        for (int i = 0; i < observations.Length; i++)
        {
            if (observations[i].UserCorrectlyObserved())
            {
                score++;
            }
        }
        return score;
    }

    /// <summary>
    /// Each observation is worth exactly one point, so the maximum is the array length.
    /// </summary>
    public int MaxScore()
    {
        return observations.Length;
    }

    public bool categorisedAnalysis = true;
    public bool reframeAvatarsAfterReplay = true;
}
