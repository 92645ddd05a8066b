/*
 * Matches speech transcripts from the Azure recognition singleton against a set of phrases. It
 * fires onTrigger with the index of the best-scoring entry, or onNoMatch with -1. Awake switches
 * the component off when the voiceAlternativeInput config is on or voice is unavailable. OnEnable
 * and OnDisable subscribe TryMatchPhrase and start or stop listening, so toggling enabled is what
 * turns recognition on and off.
 */
using Mibeza.Utility;
using Mibeza.Voice;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mibeza
{
    [Serializable]
    public class OnVoiceTriggerEvent : UnityEvent<int>
    {
    }

    class VoicePhraseDetector : MonoBehaviour
    {
        public enum ComparisonType { Exact, Similar }

        /// <summary>
        /// Minimum share of a phrase's words that must match: 0.2 means one word in five.
        /// </summary>
        [SerializeField]
        float matchSensitivity = 0.2f;

        string[] phrases;
        AzureSpeechRecognitionManager speechRecognitionManager;
        bool isVoiceAlternateInputTurnedOn;

        public class OnPhraseCompleted : CountableStringEvent { }

        public OnVoiceTriggerEvent onTrigger = new OnVoiceTriggerEvent();
        public OnVoiceTriggerEvent onNoMatch = new OnVoiceTriggerEvent();
        public OnPhraseCompleted onTriggeredPhrase = new OnPhraseCompleted();

        /// <summary>
        /// Phrase reads and writes the first entry only. The setter creates a one-element array
        /// when none exists yet, leaving any other entries in place.
        /// </summary>
        public string Phrase { get { return phrases?[0]; } set { if (phrases == null) phrases = new string[1]; phrases[0] = value; } }
        public string[] Phrases { get { return phrases; } set { phrases = value; } }

        public void Awake()
        {
            speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            isVoiceAlternateInputTurnedOn = ConfigManager.GetBool("voiceAlternativeInput");

            // enable the detector if alternate input is not active AND voice features are available
            this.enabled = !isVoiceAlternateInputTurnedOn && AppSettings.Features.VoiceAvailable;
        }

        void OnEnable()
        {
            // When alternative input is on, the listener is never added, so OnDisable skips
            // removal for the same reason.
            if (!isVoiceAlternateInputTurnedOn)
            {
                speechRecognitionManager?.PhraseProcessedEvent.AddListener(TryMatchPhrase);
                speechRecognitionManager?.StartListening();
            }
        }

        void OnDisable()
        {
            if (!isVoiceAlternateInputTurnedOn)
            {
                speechRecognitionManager?.PhraseProcessedEvent.RemoveListener(TryMatchPhrase);
                speechRecognitionManager?.StopListening();
            }
        }

        private void Matched(int option = 0)
        {
            onTrigger?.Invoke(option);
        }

        private void NoMatch()
        {
            onNoMatch?.Invoke(-1);
        }

        /// <summary>
        /// Each entry in phrases may hold alternatives separated by '|'. Every alternative is
        /// scored, but the index reported is that of the entry. For example, "yes|sure" at index 1
        /// reports 1 whichever alternative wins.
        /// </summary>
        void TryMatchPhrase(string transcript)
        {
            // The transcript is lowercased once here, and each phrase is lowercased at comparison
            // time, so matching ignores case.
            transcript = transcript.ToLower();

            int winningIndex = -1;

            float bestScore = 0; // Track the highest similarity score
            winningIndex = -1;     // Track the index of the phrase with the highest score

            for (int i = 0; i < phrases.Length; i++)
            {
                string[] splitPhrase = phrases[i].Split('|');

                foreach (var phrase in splitPhrase)
                {
                    int targetWordCount = phrase.WordCount();
                    int matches = TextUtils.CountMatchingWordsFrom(phrase.ToLower(), transcript, 0);
                    // Score is the fraction of the alternative's words counted as matching. For
                    // example, if 2 of "open the door"'s 3 words count, the score is 0.67, which
                    // clears the default 0.2.
                    float score = (float)matches / targetWordCount;

                    // Update the best score and winning index
                    if (score > bestScore)
                    {
                        bestScore = score;
                        winningIndex = i;
                    }

                    BSLogger.Log($"Comparing transcript '{transcript}' => '{phrase}' score {score * 100f}%", BSLogger.LogClassification.Info);
                }
            }

            // Determine if the match meets the sensitivity threshold
            if (bestScore >= matchSensitivity)
            {
                Matched(winningIndex);
                return;
            }


            NoMatch();
        }
    }
}
