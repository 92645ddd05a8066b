/*
 * Turns final speech results into UI actions. When speech control is activated, it subscribes to
 * the recognition manager's PhraseProcessedEvent and makes sure listening is running. Each final
 * phrase first goes through a table of alternative phrases. A "click" in the text fires a
 * pointer-down override, and the first available button whose configured phrase occurs in the text
 * is pressed. The static ToggleSpeechControl action is the switch that other code calls to turn
 * this on or off.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using Mibeza.Utility;
using I2.Loc;
using UnityEngine;

public class SpeechButtonController : MonoBehaviour
{
    [System.Serializable]
    public class AlternativePhrases
    {
        public string saidPhrase;
        public string alternativePhrase;
    }

    /// <summary>
    /// Substitutions applied to recognized text before matching, for words the recognizer tends to
    /// mishear.
    /// </summary>
    public List<AlternativePhrases> alternativePhrases = new List<AlternativePhrases>();
    
    private AzureSpeechRecognitionManager azureSpeechRecognitionManager;

    public const string MOUSE_CLICK_PHRASE = "click";

    public static System.Action<bool> ToggleSpeechControl;

    /// <summary>
    /// Guards against adding OnPhraseProcessed to the event more than once.
    /// </summary>
    private bool listeningToOnPhraseProcessed;

    void OnEnable()
    {
        // Re-subscribes after a disable/enable cycle if the controller was active before.
        if (listeningToOnPhraseProcessed)
            azureSpeechRecognitionManager?.PhraseProcessedEvent.AddListener(OnPhraseProcessed);
        // Adds a new lambda on every enable, while OnDisable resets the shared static action to
        // null, removing every subscriber, including those of other instances.
        ToggleSpeechControl += enabled =>
        {
            if (enabled)
            {
                ActivateSpeechController();
                return;
            }

            DeactivateSpeechController();
        };
    }

    void OnDisable()
    {
        ToggleSpeechControl = null;
        azureSpeechRecognitionManager?.PhraseProcessedEvent.RemoveListener(OnPhraseProcessed);
    }

    public void ActivateSpeechController()
    {
        azureSpeechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
        // Subscription and starting to listen are delayed by the WaitForWarmUp coroutine rather
        // than done here.
        StartCoroutine(WaitForWarmUp());
    }

    public void DeactivateSpeechController()
    {
        azureSpeechRecognitionManager?.PhraseProcessedEvent.RemoveListener(OnPhraseProcessed);
        listeningToOnPhraseProcessed = false;
        // StopListening is skipped inside the manager while the speechControl setting is on.
        azureSpeechRecognitionManager?.StopListening();
    }

    private IEnumerator WaitForWarmUp()
    {
        yield return new WaitForSeconds(0.1f);

        if (!listeningToOnPhraseProcessed)
        {
            azureSpeechRecognitionManager
                ?.PhraseProcessedEvent.AddListener(OnPhraseProcessed);
            listeningToOnPhraseProcessed = true; 
        }

        // Avoids calling StartListening again when a session is already running.
        if (azureSpeechRecognitionManager.State != AzureSpeechRecognitionManager.ListeningState.Listening)
            azureSpeechRecognitionManager.StartListening();
    }


    private void OnPhraseProcessed(string recognizedSpeechText)
    {
        // Phrases are ignored unless the speechControl config flag is on, even if this controller
        // is subscribed.
        if (!ConfigManager.GetBool("speechControl"))
            return;

        if (string.IsNullOrEmpty(recognizedSpeechText))
            return;

        recognizedSpeechText = CheckForAlternatives(recognizedSpeechText);

        BSLogger.Log("Recognized Speech for speech controller: " + recognizedSpeechText,
            BSLogger.LogClassification.Info);

        // Click detection does not return, so the same phrase can also press a matching button
        // below.
        if (recognizedSpeechText.ToLower().Contains(MOUSE_CLICK_PHRASE.StripPunctuation().ToLower()))
            BSInput.Current.OverrideDownInput();

        foreach(var buttonInfo in UIInput.buttonInfos)
        {
            if(!string.IsNullOrEmpty(buttonInfo.phraseKey))
            {
                // A button's phraseKey may hold several comma-separated phrases, any of which can
                // trigger it.
                var matchingPhrases = buttonInfo.phraseKey.SplitAndCleanCSV();
                var strippedRecognisedString = recognizedSpeechText.StripPunctuation().ToLower();

                foreach (var matchingPhrase in matchingPhrases)
                {
                    // Matches when a configured phrase occurs inside the stripped transcript.
                    // The first available button in buttonInfos order wins.
                    if (strippedRecognisedString.Contains(matchingPhrase.ToLower(), System.StringComparison.OrdinalIgnoreCase)
                        && buttonInfo.button.GetComponent<BSButton>().Available())
                    {
                        buttonInfo.Press();
                        return;
                    }
                }
            }
        }

        return;
    }

    

    private string CheckForAlternatives(string speechText)
    {
        string returnedText = speechText;

        foreach (var altPair in alternativePhrases)
        {
            // Only the first matching pair is applied. Detection and Replace both ignore case and
            // the said phrase's punctuation.
            if (speechText.ToLower().Contains(altPair.saidPhrase.StripPunctuation().ToLower()))
            {
                returnedText = speechText.Replace(altPair.saidPhrase.StripPunctuation(), altPair.alternativePhrase, System.StringComparison.OrdinalIgnoreCase);
                break;
            }
        }

        // Returns the input unchanged when no said phrase is found.
        return returnedText;
    }
}
