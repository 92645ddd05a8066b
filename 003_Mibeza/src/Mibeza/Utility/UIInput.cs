/*
 * Keeps a static list of on-screen Selectable buttons, each paired with a phrase so that it can be
 * pressed by name, and defines a JSON message type with string constants for call names. Adding or
 * updating a button checks its key for clashes with available registered buttons, strips
 * punctuation, lowercases it and looks it up under speech_buttons/, falling back to the key itself
 * or a running counter. Subscribers to buttonListChanged are notified after each add, each remove
 * and each successful update. TriggerUILock saves the current press lock, and Update restores it
 * once coolDownTimer has passed in unscaled time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Utility
{
    [Serializable]
    public class WebClientMessage
    {
        public string call;
        public string value;
        public string returnCall;

        public override string ToString()
        {
            // JsonUtility serialises the public fields call, value and returnCall.
            return JsonUtility.ToJson(this);
        }

        public static class Calls
        {
            public const string CODE_REQUEST = "codeGenerate.request";
            public const string REPORT_ERROR = "report.error";
            public const string APPLICATION_IS_SHUTTING_DOWN = "application.isShuttingDown";
        }

        public static class ReturnCalls
        {
            public const string CODE_RESPONSE = "codeGenerate.response";
            public const string APPLICATION_TURN_OFF = "application.turnOff";
        }

        public static class VagonSDK
        {
            public const string TURN_OFF_STREAM_MACHINE = "{\"$type\":\"14\"}";
        }
    }

    public class UIInput : MonoBehaviour
    {
        public static bool ShouldAnimateVRHandToPoint()
        {
            // True whenever any button is registered, whether or not it is currently available.
            return buttonInfos.Count > 0;
        }

        public static float coolDownTimer = 0.0f;

        public static bool lockUIPresses = false;
        /// <summary>
        /// Snapshot of lockUIPresses taken by TriggerUILock and written back by Update once the
        /// cooldown has expired.
        /// </summary>
        private static bool previousLockState = false;

        private static bool shouldRunTimer = false;

        [Serializable]
        public class ButtonInfo
        {
            public Selectable button;
            public string phraseKey;

            public void Press()
            {
                button.GetComponent<BSButton>().Clicked(true);
            }
        }

        public static List<ButtonInfo> buttonInfos = new List<ButtonInfo>();

        /// <summary>
        /// Numbers duplicate labels and supplies fallback phrases for keyless buttons; only
        /// RemoveButton resets it to zero.
        /// </summary>
        private static int emptyPhraseCount = 0;

        public static Action buttonListChanged;

        public static void TriggerUILock()
        {
            previousLockState = lockUIPresses;
            // Makes Update wait for coolDownTimer before restoring the saved lock.
            shouldRunTimer = true;
        }

        private void Update()
        {
            // BSButton stamps the cooldown in unscaled time, which keeps running while hard
            // paused, so it is compared against unscaled time too.
            if (coolDownTimer < Time.unscaledTime && shouldRunTimer)
            {
                // Clearing the flag means the lock is restored only once per trigger.
                shouldRunTimer = false;
                lockUIPresses = previousLockState;
            }
        }

        private const string SPEECH_BUTTON_TAB = "speech_buttons/";

        public static void AddButton(Selectable button, string phraseKey)
        {
            // The clash check runs on the raw key, before punctuation is stripped.
            phraseKey = DetectDuplicateLabels(button, phraseKey);

            if (!string.IsNullOrEmpty(phraseKey))
                phraseKey = TextUtils.StripPunctuation(phraseKey).ToLower();

            // Localised text under speech_buttons/<key> is preferred. For example, "play" with no
            // entry there stays "play".
            string textPhrase = string.IsNullOrEmpty(Mibeza.Localisation.GetText(
                $"{SPEECH_BUTTON_TAB}{phraseKey}", true))
                ? phraseKey
                : Mibeza.Localisation.GetText($"{SPEECH_BUTTON_TAB}{phraseKey}", true);


            // A button with no key takes the counter as its phrase. For example, with a count of 2
            // it looks up speech_buttons/2, otherwise uses "2", and the count becomes 3.
            if (string.IsNullOrEmpty(textPhrase))
            {
                textPhrase = string.IsNullOrEmpty(Mibeza.Localisation.GetText(
                    $"{SPEECH_BUTTON_TAB}{emptyPhraseCount.ToString()}", true))
                    ? emptyPhraseCount.ToString()
                    : Mibeza.Localisation.GetText($"{SPEECH_BUTTON_TAB}{emptyPhraseCount.ToString()}",
                        true);
                emptyPhraseCount++;
            }


            buttonInfos.Add(new ButtonInfo()
            {
                button = button,
                phraseKey = textPhrase
            });

            buttonListChanged?.Invoke();
        }

        public static void RemoveButton(Selectable button)
        {
            buttonInfos.RemoveAll(x => x.button == button);
            buttonListChanged?.Invoke();
            // Numbering of later duplicate and fallback phrases restarts from zero after any
            // removal.
            emptyPhraseCount = 0;
        }

        public static void UpdateSpeechKey(Selectable button, string phraseKey)
        {
            phraseKey = DetectDuplicateLabels(button, phraseKey);
            phraseKey = TextUtils.StripPunctuation(phraseKey).ToLower();
            // Only the first entry for the button is changed, and nothing happens if the button
            // was never added.
            var buttonInfo = buttonInfos.Find(x => x.button == button);

            if (buttonInfo != null)
            {
                string textPhrase = string.IsNullOrEmpty(Mibeza.Localisation.GetText(
                    $"{SPEECH_BUTTON_TAB}{phraseKey}", true))
                    ? phraseKey
                    : Mibeza.Localisation.GetText($"{SPEECH_BUTTON_TAB}{phraseKey}", true);

                buttonInfo.phraseKey = textPhrase;

                // The new phrase is also copied to the BSButton's voiceTrigger when that component
                // exists.
                if (buttonInfo.button.GetComponent<BSButton>() != null)
                    buttonInfo.button.GetComponent<BSButton>().voiceTrigger = textPhrase;

                buttonListChanged?.Invoke();
            }
        }

        /// <summary>
        /// Compares the first comma-separated item of the key with that of each available
        /// registered button. Each match sets useTwoWords on the existing button, raises the
        /// counter, and yields that item plus the counter. For example, "start" matching with a
        /// count of 0 gives "start 1". Only the last match's label is returned.
        /// </summary>
        private static string DetectDuplicateLabels(Selectable button, string phraseKey)
        {
            var returnLabel = phraseKey;
            for (int i = 0; i < buttonInfos.Count; i++)
            {
                // Entries are compared only when the registered button is available and both keys
                // are non-empty.
                if (buttonInfos[i].button.GetComponent<BSButton>().Available() &&
                    !string.IsNullOrEmpty(buttonInfos[i].phraseKey) && !string.IsNullOrEmpty(phraseKey))
                {
                    if (TextUtils.SplitAndCleanCSV(buttonInfos[i].phraseKey)[0] ==
                        TextUtils.SplitAndCleanCSV(phraseKey)[0])
                    {
                        buttonInfos[i].button.GetComponent<BSButton>().useTwoWords = true;
                        emptyPhraseCount++;
                        returnLabel = TextUtils.SplitAndCleanCSV(phraseKey)[0] + " " + emptyPhraseCount.ToString();
                    }
                }
            }

            return returnLabel;
        }
    }
}
