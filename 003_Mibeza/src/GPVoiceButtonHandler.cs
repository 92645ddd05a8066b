/*
 * Lets the player pick a spawned popup button by speaking one of its listed phrases, and can end
 * the popup after a timeout. Voice is used only when voice, microphone permission and internet are
 * all available and the voiceAlternativeInput config flag is false. In that case, listening and
 * the timeout both start when the spawner finishes; without voice, only the timeout runs, started
 * from Start. Each processed phrase either presses the first matching button or plays a negative
 * sound.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Audio;
using Behaviour = Mibeza.Avatars.Behaviour;
using Mibeza.Utility;

/// <summary>
/// turning this off - not used in current stories! That doesn't mean this mustn't work
/// uses full sentence .phrases
/// </summary>
public class GPVoiceButtonHandler : MonoBehaviour
{
    private GenericPopupSequence mainSequence;
    private GPButtonSpawner buttonSpawner;
    private AzureSpeechRecognitionManager azureSpeechRecognitionManager;
    private bool speechRecognitionAvailable = true;
    private bool isVoiceAlternateInputEnabled;

    private void Awake()
    {
        mainSequence = GetComponentInParent<GenericPopupSequence>();
        buttonSpawner = GetComponentInParent<GPButtonSpawner>();
        azureSpeechRecognitionManager = Mibeza.Utility.Singleton<AzureSpeechRecognitionManager>.Instance;
        isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput", false);
        speechRecognitionAvailable =
            AppSettings.Features.VoiceAvailable && Application.HasUserAuthorization(UserAuthorization.Microphone) &&
            AppSettings.Features.Internet && !isVoiceAlternateInputEnabled;
        

        if (speechRecognitionAvailable)
        {
            buttonSpawner.OnSpawnComplete += ListenForPhrase;
        }
    }

    private void Start()
    {
        if (!speechRecognitionAvailable)
        {
            StartCoroutine(WaitToSkip());
        }
    }

    private void OnDisable()
    {
        if (speechRecognitionAvailable)
        {
            buttonSpawner.OnSpawnComplete -= ListenForPhrase;
            azureSpeechRecognitionManager?.PhraseProcessedEvent.RemoveListener(OnPhraseProcessed);
            azureSpeechRecognitionManager?.StopListening();
        }
    }
   
    private IEnumerator PressButtonCR(int buttonID)
    {
        azureSpeechRecognitionManager.StopListening();
        buttonSpawner.spawnedButtons[buttonID].animator.SetBool("Selected", true);
        AudioController.Instance.PlayUI(UISounds.Click);
        // One frame passes after the selected animation and click sound before the choice is sent
        // to the spawner.
        yield return null;
        buttonSpawner.ButtonSelected(buttonID);
    }

    private void OnPhraseProcessed(string recognizedSpeechText)
    {
        for (int i = 0; i < buttonSpawner.spawnedButtons.Count; i++)
        {
            // Each button's phrases come from the localised "<localisationID>/<buttonID>/phrase"
            // text, split as comma-separated values. Buttons and then phrases are checked in
            // order, and the first hit wins.
            var phrases = Localisation.GetText(mainSequence.localisationID + "/" + mainSequence.buttonIDs[i] + "/phrase").SplitAndCleanCSV().ToList<string>();
            string recognisedSpeechTextStripped = recognizedSpeechText.StripPunctuation().ToLower();
            
            foreach (var phrase in phrases)
            {
                // Both sides lose punctuation and case, so "Yes, please!" matches the phrase "yes
                // please". Contains also matches a phrase inside longer speech.
                if (recognisedSpeechTextStripped.Contains(phrase.StripPunctuation().ToLower(), System.StringComparison.OrdinalIgnoreCase))
                {
                    StartCoroutine(PressButtonCR(i));
                    return;
                }
            }
        }

        StartCoroutine(NoRecognisedFeedback());
    }

    private void ListenForPhrase()
    {
        StartCoroutine(WaitToSkip());
        azureSpeechRecognitionManager.StartListening();
        azureSpeechRecognitionManager?.PhraseProcessedEvent.AddListener(OnPhraseProcessed);
    }
   
    private IEnumerator NoRecognisedFeedback()
    {
        yield return new WaitForSeconds(0.5f);
        AudioController.Instance.PlayUI(UISounds.Negative);
    }

    /// <summary>
    /// Does nothing unless the sequence uses a timeout. Otherwise, after timeoutDuration seconds it
    /// hides the dialog and then exits with "exit".
    /// </summary>
    private IEnumerator WaitToSkip()
    {
        if (!mainSequence.useTimeout)
        {
            yield break;
        }
        yield return new WaitForSeconds(mainSequence.timeoutDuration);
        mainSequence.dialogUI.Hide(delegate { mainSequence.nodeOwner.OnExit("exit"); });
    }
}
