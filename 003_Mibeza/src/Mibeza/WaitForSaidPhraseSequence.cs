/*
 * Shows a dialog filled from {id}-prefixed localisation keys and listens for speech, continuing
 * once recognised text matches one of the comma-separated phrases, or any text at all when
 * matchAnyWord is set. If recognition can't be used it waits five seconds instead. Pausing is
 * blocked while it runs; the skip button hides the dialog, stops listening and exits the owning
 * node with "skip".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Show a dialog and wait until the user has said one of the localised phrases.
    /// </summary>
    public class WaitForSaidPhraseSequence : Sequence
    {
        [ReadOnly]
        public string id;
        [ReadOnly]
        public bool matchAnyWord;

        // UI properties
        [SerializeField]
        [Header("UI references")]
        private DialogUI dialogUI;
        public GameObject headerHolder;
        public GameObject textHolder;
        public GameObject skipButton;
        
        // Voice recognition properties
        AzureSpeechRecognitionManager azureSpeechRecognitionManager;
        
        bool phraseDetected;
        List<string> phrasesToMatch;
        private bool speechRecognitionAvailable = true;

        private bool isVoiceAlternateInputEnabled;

        /// <summary>
        /// Used in place of the phrase wait when recognition is unavailable.
        /// </summary>
        private const float waitTimeIfNoRecognition = 5f;

        void Awake()
        {
            azureSpeechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
        }

        /// <summary>
        /// A missing header or body text hides its holder; a missing button text leaves the skip
        /// button's label unchanged.
        /// </summary>
        void Initialise()
        {
            dialogUI.gameObject.SetActive(true);
            
            var consentText = Localisation.GetText($"{id}/header");
            if (!string.IsNullOrEmpty(consentText))
            {
                headerHolder.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = consentText;
            }
            else
            {
                headerHolder.gameObject.SetActive(false);
            }
            
            var text = Localisation.GetText($"{id}/text");
            if (!string.IsNullOrEmpty(text))
            {
                textHolder.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = text;
            }
            else
            {
                textHolder.gameObject.SetActive(false);
            }
            
            var skipText = Localisation.GetText($"{id}/button");
            if (!string.IsNullOrEmpty(skipText))
            {
                skipButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = skipText;
            }

            var phrases = Localisation.GetText($"{id}/phrase");
            phrasesToMatch = new List<string>();
            if (!string.IsNullOrEmpty(phrases))
            {
                phrasesToMatch = phrases.SplitAndCleanCSV().ToList();
            }
            
            phraseDetected = false;
            
            isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput");
            // Recognition counts as available only when voice is a feature, the manager is
            // listening, the microphone is authorised, internet is available and the alternative
            // voice input setting is off; if any of these fails, TimelineCR falls back to the
            // fixed wait.
            speechRecognitionAvailable = AppSettings.Features.VoiceAvailable && azureSpeechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Listening;
            speechRecognitionAvailable = speechRecognitionAvailable && Application.HasUserAuthorization(UserAuthorization.Microphone);
            speechRecognitionAvailable = speechRecognitionAvailable && AppSettings.Features.Internet;
            speechRecognitionAvailable = speechRecognitionAvailable && !isVoiceAlternateInputEnabled;
        }

        void OnPhraseProcessed(string recognizedSpeechText)
        {
            // Both sides have punctuation stripped and are lower-cased, and the match is a
            // substring test, so a phrase such as "i agree" matches any recognised sentence
            // containing it.
            var strippedText = recognizedSpeechText.StripPunctuation().ToLower();

            // With matchAnyWord set, any recognised text completes the wait, whatever
            // phrasesToMatch holds.
            if (matchAnyWord)
            {
                phraseDetected = true;
                return;
            }
            
            foreach (var phrase in phrasesToMatch)
            {
                if (strippedText.Contains(phrase.StripPunctuation().ToLower(), StringComparison.OrdinalIgnoreCase))
                {
                    phraseDetected = true;
                }
            }
        }

        public void Press_SkipButton()
        {
            StartCoroutine(SkipCR());
        }

        IEnumerator SkipCR()
        {
            yield return dialogUI.HideCR();
            yield return CleanUpSpeechRecognitionCR();
            nodeOwner.OnExit("skip");
            AppSettings.SoftPauseAllowed = true;
            AppSettings.HardPauseAllowed = true;
        }

        /// <summary>
        /// Stops listening and unsubscribes OnPhraseProcessed, then waits half a second; used on
        /// both the normal path and the skip path.
        /// </summary>
        IEnumerator CleanUpSpeechRecognitionCR()
        {
            azureSpeechRecognitionManager?.StopListening();
            azureSpeechRecognitionManager?.PhraseProcessedEvent.RemoveListener(OnPhraseProcessed);
            yield return new WaitForSeconds(0.5f);
        }

        protected override IEnumerator TimelineCR()
        {
            AppSettings.SoftPauseAllowed = false;
            AppSettings.HardPauseAllowed = false;
            
            // Listening starts before Initialise, so its listening-state check comes after
            // StartListening has been called.
            if (!isVoiceAlternateInputEnabled)
            {
                azureSpeechRecognitionManager?.StartListening();
                azureSpeechRecognitionManager?.PhraseProcessedEvent.AddListener(OnPhraseProcessed);
            }
            Initialise();

            yield return dialogUI.ShowCR();


            // The wait on phraseDetected has no timeout; it ends when recognised speech matches.
            if (speechRecognitionAvailable)
            {
                yield return new WaitUntil(() => phraseDetected);
            }
            else
            {
                yield return new WaitForSeconds(waitTimeIfNoRecognition);
            }

            yield return dialogUI.HideCR();
            yield return CleanUpSpeechRecognitionCR();

            AppSettings.SoftPauseAllowed = true;
            AppSettings.HardPauseAllowed = true;
        }
    }
}
