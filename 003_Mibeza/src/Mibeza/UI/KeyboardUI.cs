/*
 * Collects key presses into one string and shows it split across several text outputs, each filled
 * up to its own maxChar in list order. Validation is allowed only while the length lies between
 * the summed minChar and the summed maxChar of all outputs. RunCR shows the pop-up, waits until
 * Validate or Cancel sets the completion flag, then hides it; listeners passed to OnSelection and
 * OnCancel receive the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Audio;
using Mibeza.Utility;
using Mibeza.UI;
using UnityEngine.EventSystems;

namespace Mibeza.UI
{
    /// <summary>
    /// Simple on-screen keyboard, allowing the users to enter up to a defined number of characters.
    /// </summary> 
    public class KeyboardUI : PopupUI, IReturnsSelection<string>
    {
        /// <summary>
        /// The order of this list sets which output is filled first, and every character total
        /// below is summed over it.
        /// </summary>
        [SerializeField] private List<OutputConfig> outputConfigs = null;
        [SerializeField] private Button validateButton = null;
        [SerializeField] private Button backspaceButton = null;
        [SerializeField] private Button cancelButton = null;

        /// <summary>
        /// Set by Validate or Cancel; RunCR and WaitForCodeFromUserCR poll it each frame.
        /// </summary>
        private bool completed = false;

        private string validatedText;

        private Action<string> onSelection;
        private Action onCancel;

        [Serializable]
        private class OutputConfig
        {
            public TextMeshProUGUI output;
            public int minChar = 4;
            public int maxChar = 4;
        }

        /// <summary>
        /// With the default of 4 and 4 on two outputs, both totals are 8, so exactly eight
        /// characters are accepted.
        /// </summary>
        private int TotalMinChars()
        {
            int charCount = 0;
            foreach (OutputConfig outputField in outputConfigs)
            {
                charCount += outputField.minChar;
            }
            return charCount;
        }

        private int TotalMaxChars()
        {
            int charCount = 0;
            foreach (OutputConfig outputField in outputConfigs)
            {
                charCount += outputField.maxChar;
            }
            return charCount;
        }

        public string Result
        {
            get
            {
                return validatedText;
            }
        }

        /// <summary>
        /// Text is cleared on every enable, so a reopened keyboard starts empty.
        /// </summary>
        public override void OnEnable()
        {
            validatedText = "";
            base.OnEnable();
            UpdateDisplay();
        }

        /// <summary>
        /// An empty or null label hides the cancel button.
        /// </summary>
        public void Populate(string cancelButtonText)
        {
            cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelButtonText;
            bool hideButton = string.IsNullOrEmpty(cancelButtonText);
            cancelButton.gameObject.SetActive(!hideButton);
        }

        /// <summary>
        /// Removes the last character; on empty text it only refreshes the display.
        /// </summary>
        public void Backspace()
        {
            if (validatedText != "")
            {
                validatedText = validatedText.Substring(0, validatedText.Length - 1);
            }

            UpdateDisplay();
        }

        /// <summary>
        /// Keys past the summed maxChar are dropped, but the click sound and the refresh still
        /// happen.
        /// </summary>
        public void KeyPressed(string key)
        {
            if (validatedText.Length < TotalMaxChars())
            {
                validatedText += key;
            }

            AudioController.Instance.PlayUI(UISounds.Click);
            UpdateDisplay();
        }

        public void OverrideText(string text)
        {
            validatedText = text;
            UpdateDisplay();
        }
        /// <summary>
        /// With two outputs of maxChar 4 and the text "abcdef", the first shows "abcd", the second
        /// "ef", and any later output gets an empty string.
        /// </summary>
        private void UpdateDisplay()
        {
            int charProcessed = 0;
            int charSegment = 0;

            foreach (OutputConfig outputField in outputConfigs)
            {
                outputField.output.gameObject.SetActive(false);
                // Takes whatever is left when fewer than maxChar characters remain, so Substring
                // never runs past the end of the text.
                if ((validatedText.Length - charProcessed) < outputField.maxChar)
                {
                    charSegment = (validatedText.Length - charProcessed);
                }
                else
                {
                    charSegment = outputField.maxChar;
                }
                outputField.output.text = validatedText.Substring(charProcessed, charSegment);
                charProcessed += charSegment;
            }
            validateButton.interactable = IsValid();
            backspaceButton.interactable = validatedText.Length > 0;

            foreach (OutputConfig outputField in outputConfigs)
            {
                outputField.output.gameObject.SetActive(true);
            }
        }

        private bool IsValid()
        {
            int charCount = validatedText.Length;
            if (charCount >= TotalMinChars() && charCount <= TotalMaxChars())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Invalid text is ignored: no callback runs and the keyboard stays open.
        /// </summary>
        public virtual void Validate()
        {
            if (IsValid())
            {
                onSelection?.Invoke(Result);
                completed = true;
            }
        }

        public IEnumerator RunCR()
        {
            completed = false;

            yield return ShowCR();

            while (!completed)
            {
                yield return null;
            }

            yield return HideCR();
        }

        /// <summary>
        /// Only waits for completion; it neither shows nor hides the pop-up.
        /// </summary>
        public IEnumerator WaitForCodeFromUserCR()
        {
            completed = false;

            while (!completed)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Text is cleared before onCancel runs, so Result reads empty inside the listener.
        /// </summary>
        public void Cancel()
        {
            validatedText = "";
            completed = true;
            onCancel?.Invoke();
        }

        /// <summary>
        /// In VR, blocks UI presses for 0.4 seconds, then sends a pointer-exit to the selected
        /// object and deselects every child Button.
        /// </summary>
        private IEnumerator ReleaseKeys()
        {
            if (AppSettings.Features.VR)
            {
                UIInput.lockUIPresses = true;
                yield return new WaitForSeconds(0.4f);
                UIInput.lockUIPresses = false;
            }
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();
            EventSystem thisEvent = UnityEngine.EventSystems.EventSystem.current;

            PointerEventData pointer = new PointerEventData(thisEvent);
            ExecuteEvents.Execute(thisEvent.currentSelectedGameObject, pointer, ExecuteEvents.pointerExitHandler);
            foreach (Button button in buttons)
            {
                button.OnDeselect(null);
            }
        }

        public void Update()
        {

        }

        public void OnSelection(Action<string> listener)
        {
            this.onSelection = listener;
        }

        public void OnCancel(Action listener)
        {
            this.onCancel = listener;
        }
    }
}
