/*
 * Refreshes a debug text overlay every frame with the current sequencer node, the speech ID and
 * play time, the speech transcript, the scenario module and the current observation. The LLM text,
 * background and buttons are shown only while the current scenario reports LLM support. Each text
 * field is optional, because a null reference skips its update, so one overlay can show any subset
 * of these fields.
 */
using Mibeza;
using Mibeza.Animation;
using Mibeza.Utility;
using TMPro;
using UnityEngine;

public class DebugInfoOverlay : MonoBehaviour
{
    #region Public

    public TMP_Text nodeIDText;
    public TMP_Text speechIDText;
    public TMP_Text transcriptText;
    public TMP_Text moduleIDText;
    public TMP_Text observationIDText;

    [Header("LLM")]
    public TMP_Text llmText;
    public GameObject llmBG;
    public GameObject llmButtonShow;
    public GameObject llmButtonHide;

    #endregion

    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (nodeIDText != null)
        {
            nodeIDText.text = "<b>Current Node: </b>" + Singleton<StepSequencer>.Instance.currentGraph.current.name;
        }

        if (speechIDText != null)
        {
            float currentPlayTime = Singleton<AnimationManager>.Instance.CurrentPlayTime;

            // The play time is shown with two decimals, so 3.456 appears as "(3.46s)". The speech
            // ID is passed through StateManagement.GetStateString before display.
            speechIDText.text = string.Format("<b>Speech ID:</b> {0} ({1:0.00}s)", StateManagement.GetStateString(Singleton<AnimationManager>.Instance.currentSpeechID), currentPlayTime);
        }

        if (transcriptText != null)
        {
            transcriptText.text = "<b>Spoken Transcript: \n</b>" + AzureSpeechRecognitionManager.Instance.debugTranscript;
        }

        if (moduleIDText != null)
        {
            // With no current scenario the null-conditional yields null, and concatenating null
            // adds nothing, so the label ends after "Current Module:".
            moduleIDText.text = "<b>Current Module: </b>" + ScenarioManager.Instance.CurrentScenario?.ID;
        }

        if (observationIDText != null)
        {
            // FindObjectOfType searches the scene on every frame. If there is no
            // ObservationSequence, or it has no current observation, the label ends empty.
            observationIDText.text = "<b>Current Observation: </b>" + FindObjectOfType<ObservationSequence>()?.CurrentObservation?.key;
        }

        if (llmText != null)
        {
            // Only the llmText null check guards this block, so llmBG and both buttons must be
            // assigned whenever llmText is.
            if (ScenarioManager.Instance.CurrentScenario != null && ScenarioManager.Instance.CurrentScenario.llmAvailable)
            {
                llmText.gameObject.SetActive(true);
                llmBG.SetActive(true);
                llmButtonShow.SetActive(true);
                llmButtonHide.SetActive(true);
            }
            else
            {
                llmText.gameObject.SetActive(false);
                llmBG.SetActive(false);
                llmButtonShow.SetActive(false);
                llmButtonHide.SetActive(false);
            }
        }
    }
}
