/*
 * Checks that voice input works: it shows a popup, sets the detector's phrase from localised text
 * and listens through the speech recognition manager. Listening stops once the phrase is detected,
 * skip is pressed, ten seconds pass or the dominant-hand mouse-left button goes down. Without a
 * recognition manager, or with the alternative voice input setting on, the popup is shown and
 * hidden straight away.
 */
using System.Collections;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    public class VoiceTutorialSequence : Sequence
    {
        #region Members

        [SerializeField]
        private string            phrase;
        [SerializeField]
        private VoicePhraseDetector voiceDetector;
        [SerializeField]
        private PopupUI voiceUI;
        bool                voiceDetected;
        bool                skipPressed;

        #endregion

        public override bool AllowUserSkip()
        {
            return false;   // This could be set on a per sequence basis, but not something that is needed atm. 
        }
        
        /// <summary>
        /// Skipped whenever voice isn't available, and the user can't skip it.
        /// </summary>
        public override bool ShouldSkip()
        {
            return !AppSettings.Features.VoiceAvailable;
        }
        
        public void OnPhraseTrigger()
        {
            voiceDetected = true;
        }
        
        public void OnSkipPressed()
        {
            skipPressed = true;
        }

        protected IEnumerator VoiceTestCR()
        {
            yield return voiceUI.ShowCR();
            
            voiceDetector.Phrase = Localisation.GetText(phrase);
            voiceDetected = false;
            var timer = 0.0f;
            AzureSpeechRecognitionManager speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            bool isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput");
            if (speechRecognitionManager != null && !isVoiceAlternateInputEnabled)
            {
                speechRecognitionManager.StartListening();
                // The timer advances by frame time after each yielded frame, so the ten-second
                // limit is in real seconds, about 600 frames at 60 fps.
                while (!voiceDetected && !skipPressed && timer < 10.0f && !(BSInput.Current.GetDown(ButtonType.MouseLeft, HandType.Dominant)))
                {
                    yield return null;
                    timer += Time.deltaTime;
                }

                // The positive sound plays on every ending except skip, including the timeout.
                if (!skipPressed)
                {
                    AudioController.Instance.PlayUI(UISounds.Positive);
                }
                speechRecognitionManager.StopListening();
                
            }
            yield return voiceUI.HideCR();
        }

        protected override IEnumerator TimelineCR()
        {
            yield return VoiceTestCR();
        }
    }
}
