/*
 * Gives a popup's spawned answer buttons click and voice input, and plays the feedback for a
 * choice. Once the required GPButtonSpawner reports that spawning is complete, SetupButtons trims
 * each label, records it as a voice phrase at the same index as its button, and hooks up clicks.
 * Voice listening starts only when the voiceAlternativeInput config flag is false. Clicks and
 * recognised phrases both go through PressButtonCR, and the hasButtonBeenPressed flag limits it to
 * one press before the choice is handed back to the spawner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Audio;
using Mibeza;

/// <summary>
/// Interfaces a GUIPopup with its GPButtonSpawner and handles garners button inputs (including voice)
/// </summary>
[RequireComponent(typeof(GPButtonSpawner))]
public class GPConversationButtonHandler : MonoBehaviour
{
    [SerializeField] private GameObject statusText;
    public bool voiceEnabled = true;
    private List<string> buttonPhrases = new List<string>();
    private GPButtonSpawner buttonSpawner;
    private VoicePhraseDetector voicePhraseDetector;
    private AudioController audioController;
    private AzureSpeechRecognitionManager speechRecognitionManager;
    private bool hasButtonBeenPressed;
    private bool isVoiceAlternateInputEnabled;

    private void Awake()
    {
        buttonSpawner = GetComponent<GPButtonSpawner>();
        isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput", false);
        // The spawner's own button event is switched off here; the choice reaches the spawner
        // later, through ButtonSelected at the end of PressButtonCR.
        buttonSpawner.enableButtonEvent = false;
        audioController = AudioController.Instance;
        speechRecognitionManager = Mibeza.Utility.Singleton<AzureSpeechRecognitionManager>.Instance;

        if (statusText != null)
        {
            statusText.gameObject.SetActive(false);
        }

        buttonSpawner.OnSpawnComplete += SetupButtons;
    }

    private void OnDisable()
    {
        // Cleanup runs only in the same config case in which voice listening was started.
        if (!isVoiceAlternateInputEnabled)
        {
            buttonSpawner.OnSpawnComplete -= SetupButtons;
            voicePhraseDetector?.onTrigger.RemoveListener(VoicePhraseTrigger);
            voicePhraseDetector?.onNoMatch.RemoveListener(NotRecognised);
            speechRecognitionManager?.StopListening();
        }
    }

    private void SetupButtons()
    {
        voicePhraseDetector = GetComponent<VoicePhraseDetector>();
        if (voicePhraseDetector == null) voicePhraseDetector = gameObject.AddComponent<VoicePhraseDetector>();
        buttonPhrases.Clear();
        for (var i = 0; i < buttonSpawner.spawnedButtons.Count; i++)
        {
            var buttonPressed = buttonSpawner.spawnedButtons[i];
            var buttonID = i;
            hasButtonBeenPressed = false;
            // Labels may carry extra text after a '|'. Only the part before the first '|' is shown
            // and used as the voice phrase, so "Yes|agree" becomes "Yes".
            string buttonText = buttonPressed.GetComponentInChildren<TMPro.TMP_Text>().text.Split('|')[0];
            buttonPressed.GetComponentInChildren<TMPro.TMP_Text>().text = buttonText;
            // Phrases are added in button order, so a phrase index from the detector is also the
            // button index used by VoicePhraseTrigger.
            buttonPhrases.Add(buttonText);
            // buttonID is a fresh copy for each iteration, so each listener captures its own index
            // rather than the loop's final value.
            buttonPressed.onClick.AddListener(delegate { StartCoroutine(PressButtonCR(buttonID)); });
        }

        if (!isVoiceAlternateInputEnabled)
        {
            EnableVoiceRecognitionOnButtons();
        }
    }

    private void EnableVoiceRecognitionOnButtons()
    {
        if (voicePhraseDetector == null)
        {
            Debug.LogError("VoicePhraseDetector component not found. Disabling VoiceRecognition.");
            return;
        }

        voicePhraseDetector.Phrases = buttonPhrases.ToArray();


        if (voiceEnabled)
        {
            speechRecognitionManager.StartListening();
            voicePhraseDetector.onTrigger.AddListener(VoicePhraseTrigger);
            voicePhraseDetector.onNoMatch.AddListener(NotRecognised);
        }

    }

    /// <summary>
    /// Ignores phrases for buttons that are not interactable; otherwise it logs the choice and
    /// presses the button the same way a click does.
    /// </summary>
    private void VoicePhraseTrigger(int detectedPhraseIndex)
    {
        if (!buttonSpawner.spawnedButtons[detectedPhraseIndex].interactable)
        {
            return;
        }

        BSLogger.Log(
            "Button pressed via voice was " + buttonSpawner.spawnedButtons[detectedPhraseIndex].gameObject.name,
            BSLogger.LogClassification.Step);
        StartCoroutine(PressButtonCR(detectedPhraseIndex));

    }

    private void NotRecognised(int i)
    {
        StartCoroutine(NoRecognisedFeedback());
    }

    private IEnumerator PressButtonCR(int buttonNumber)
    {
        // Every press after the first is dropped, whether it comes from voice or from a click.
        if (hasButtonBeenPressed)
            yield break;

        hasButtonBeenPressed = true;
        speechRecognitionManager.StopListening();
        var buttonPressed = buttonSpawner.spawnedButtons[buttonNumber];
        audioController.PlayUI(UISounds.Click);
        buttonPressed.GetComponent<UnityEngine.UI.Button>().animator.SetBool("Selected", true);
        var buttonID = buttonSpawner.mainSequence.buttonIDs[buttonNumber];
        var particleSpawned = false;

        // An id containing "correct" but not "incorrect" gets the particles and the positive
        // sound. For example, "q1_correct" waits 1 + 2 seconds before the choice is sent, while
        // "q1_incorrect" skips this block and waits 1 second below.
        if (buttonID.Contains("correct") && !buttonID.Contains("incorrect"))
        {
            yield return new WaitForSeconds(1f);
            particleSpawned = true;
            buttonPressed.GetComponentInChildren<ParticleSystem>().Play();
            audioController.PlayUI(UISounds.Positive);
            yield return new WaitForSeconds(2f);
        }

        if (!particleSpawned)
        {
            yield return new WaitForSeconds(1f);
        }

        buttonSpawner.ButtonSelected(buttonNumber);
    }

    /// <summary>
    /// Plays the negative sound and shows the localised NOT_RECOGNISED text for 5 seconds, unless a
    /// button has already been pressed.
    /// </summary>
    private IEnumerator NoRecognisedFeedback()
    {
        if (hasButtonBeenPressed)
        {
            yield break;
        }
        AudioController.Instance.PlayUI(UISounds.Negative);

        if (statusText != null)
        {
            statusText.GetComponent<TMPro.TextMeshProUGUI>().text = Localisation.GetText("NOT_RECOGNISED");
        }

        if (statusText != null)
        {
            statusText.SetActive(true);
        }

        yield return new WaitForSeconds(5f);

        if (statusText != null)
        {
            statusText.gameObject.SetActive(false);
        }
    }
}
