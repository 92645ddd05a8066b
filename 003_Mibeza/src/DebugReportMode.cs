/*
 * Writes the current node, speech ID, spoken transcript and module into four text fields on every
 * frame.
 */
using Mibeza;
using Mibeza.Animation;
using Mibeza.Utility;
using TMPro;
using UnityEngine;

public class DebugReportMode : MonoBehaviour
{
    #region Public

    public TMP_Text nodeIDText;
    public TMP_Text speechIDText;
    public TMP_Text transcriptText;
    public TMP_Text moduleIDText;

    #endregion

    private void Update()
    {
        // Nothing here checks for null, so all four text fields, the current graph node and the
        // current scenario must exist, or Update throws.
        nodeIDText.text = "<b>Current Node: </b>" + Singleton<StepSequencer>.Instance.currentGraph.current.name;
        speechIDText.text = "<b>Speech ID: </b>" + Singleton<AnimationManager>.Instance.currentSpeechID;
        transcriptText.text = "<b>Spoken Transcript: \n</b>" + Singleton<AzureSpeechRecognitionManager>.Instance.debugTranscript;
        moduleIDText.text = "<b>Current Module: </b>" + Singleton<ScenarioManager>.Instance.CurrentScenario.ID;
    }
}
