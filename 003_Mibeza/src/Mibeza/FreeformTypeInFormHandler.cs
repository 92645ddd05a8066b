/*
 * Runs a typed free-text answer form: it loads localisation term paths for its messages, checks
 * the trimmed input against a character whitelist chosen by the configured language, and shows
 * warnings in the panel title or an error popup. Setup must run before use, because it wires the
 * input field and submit button and resets the message paths to their defaults; custom paths
 * passed to SetUpFreeformValidationFeedback afterwards replace those defaults. Callers poll
 * Submitted and then read the accepted answer with GetText. While the field has focus, hard pause
 * is disallowed.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.UI;

namespace Mibeza
{
    public class FreeformTypeInFormHandler : MonoBehaviour
    {
        /// <summary>
        /// Each pattern is anchored at both ends, so the whole trimmed input must consist only of
        /// letters, digits, whitespace and the listed punctuation for that language.
        /// </summary>
        private static readonly string englishInputValidationRegex =
            @"^[a-zA-Z0-9\s.,!?'\-:…—’""“”]*$";
        private static readonly string frenchInputValidationRegex =
            @"^[a-zA-Z0-9\s.,!?'\-:…À-ÖØ-öø-ÿçéèêëîïôûùüÿœæÇÉÈÊËÎÏÔÛÙÜŸŒÆàâû«»—’]*$";
        private static readonly string germanInputValidationRegex =
            @"^[a-zA-Z0-9\s.,!?'\-:…„“äöüßÄÖÜ]*$";
        /// <summary>
        /// The three anchored patterns are joined by alternation, so input passes when the whole
        /// string fits any one language's set, not a mix drawn from two sets.
        /// </summary>
        private static readonly string globalInputValidationRegex =
            $"{englishInputValidationRegex}|{frenchInputValidationRegex}|{germanInputValidationRegex}";
        /// <summary>
        /// When false, SetupVRKeyboard leaves the VR keyboard closed even in VR mode.
        /// </summary>
        [SerializeField] private bool controlVrKeyboard = true;
        [SerializeField] private Button submitButtonUI = default;
        [SerializeField] private TMP_InputField typeInInputField = default;
        [SerializeField] private TMP_Text placeHolderText = default;

        /// <summary>
        /// Holds the six localisation term paths used for the panel title, warnings, placeholder
        /// and error popup; each is passed to Localisation.GetText when shown.
        /// </summary>
        [Serializable]
        [Tooltip("this contains I2Languages paths for validation messages of type-in freeform inputs")]
        private class FreeformValidationFeedback
        {
            public string defaultTitle;
            public string emptyWarning;
            public string invalidInput;
            public string placeholderText;
            public string invalidInputTitle;
            public string invalidInputDescription;

            public FreeformValidationFeedback(string defaultTitle, string emptyWarning, string invalidInput, string placeholderText, string invalidInputTitle, string invalidInputDescription)
            {
                this.defaultTitle = defaultTitle;
                this.emptyWarning = emptyWarning;
                this.invalidInput = invalidInput;
                this.placeholderText = placeholderText;
                this.invalidInputTitle = invalidInputTitle;
                this.invalidInputDescription = invalidInputDescription;
            }
        }

        [SerializeField] private Color defaultMessageColour = Color.white;

        [SerializeField] private Color warningMessageColour = Color.red;

        [SerializeField] private VRKeyboard vrKeyboard = default;

        public TextMeshProUGUI panelTitleText;

        /// <summary>
        /// Null until SetUpFreeformValidationFeedback runs; every reader falls back to the matching
        /// FEEDBACK_ constant in that case.
        /// </summary>
        FreeformValidationFeedback freeformValidationFeedback;

        /// <summary>
        /// Default term paths, used when a caller passes an empty string or before the feedback
        /// object exists.
        /// </summary>
        private const string FEEDBACK_DEFAULT_TITLE = "dialog/voiceAltInput/panel/default";
        private const string FEEDBACK_EMPTY_WARNING = "dialog/voiceAltInput/panel/emptyWarning";
        private const string FEEDBACK_INVALID_INPUT = "dialog/voiceAltInput/panel/invalidInput";
        private const string FEEDBACK_PLACEHOLDER_TEXT = "dialog/voiceAltInput/panel/placeHolderText";
        private const string FEEDBACK_INVALID_INPUT_TITLE = "dialog/voiceAltInput/invalidInput/title";
        private const string FEEDBACK_INVALID_INPUT_DESCRIPTION = "dialog/voiceAltInput/invalidInput/description";
        private const string FEEDBACK_TRY_AGAIN = "dialog/voiceAltInput/tryAgain";


        /// <summary>
        /// True only after a submit that passed both the empty check and the whitelist; a failed
        /// submit sets it back to false.
        /// </summary>
        private bool submitted;
        public bool Submitted => submitted;

        /// <summary>
        /// Last accepted answer; null until the first successful submit and left unchanged by
        /// failed submits.
        /// </summary>
        private string text;

        public Color DefaultMessageColour
        {
            get { return defaultMessageColour; }
            set { defaultMessageColour = value; }
        }

        public Color WarningMessageColour
        {
            get { return warningMessageColour; }
            set { warningMessageColour = value; }
        }

        /// <summary>
        /// The current non-warning title; warnings do not overwrite it, so OnTypeInTextValueChanged
        /// can restore it.
        /// </summary>
        private string typeInPanelTitleText;

        /// <summary>
        /// Calls SetUpFreeformValidationFeedback with no arguments, so any custom paths set before
        /// Setup are reset to the defaults.
        /// </summary>
        public void Setup()
        {
            SetUpFreeformValidationFeedback();

            PreventPausingWhileTyping();

            string placeholderText = freeformValidationFeedback != null
               ? freeformValidationFeedback.placeholderText
               : FEEDBACK_PLACEHOLDER_TEXT;
            placeHolderText.text = Localisation.GetText(placeholderText);
            // Typing restores the normal title, and clicking submit runs validation; neither
            // listener is removed here.
            typeInInputField.onValueChanged.AddListener(OnTypeInTextValueChanged);
            submitButtonUI.onClick.AddListener(() => ValidateAndSubmitForm());
        }

        /// <summary>
        /// Turns hard pause off when the field is selected and back on when it is deselected, so a
        /// pause key pressed while typing does not hard-pause.
        /// </summary>
        private void PreventPausingWhileTyping()
        {
            typeInInputField.onSelect.AddListener((string val) => AppSettings.HardPauseAllowed = false);
            typeInInputField.onDeselect.AddListener((string val) => AppSettings.HardPauseAllowed = true);
        }

        public void SetUpFreeformValidationFeedback(
            string defaultTitle = "",
            string emptyWarning = "",
            string invalidInput = "",
            string placeholderText = "",
            string invalidInputTitle = "",
            string invalidInputDescription = ""
            )
        {
            // Any null or empty argument is replaced by its default path, so every field of the
            // feedback object is non-empty.
            freeformValidationFeedback = new(
                string.IsNullOrEmpty(defaultTitle) ? FEEDBACK_DEFAULT_TITLE : defaultTitle,
                string.IsNullOrEmpty(emptyWarning) ? FEEDBACK_EMPTY_WARNING : emptyWarning,
                string.IsNullOrEmpty(invalidInput) ? FEEDBACK_INVALID_INPUT : invalidInput,
                string.IsNullOrEmpty(placeholderText) ? FEEDBACK_PLACEHOLDER_TEXT : placeholderText,
                string.IsNullOrEmpty(invalidInputTitle) ? FEEDBACK_INVALID_INPUT_TITLE : invalidInputTitle,
                string.IsNullOrEmpty(invalidInputDescription) ? FEEDBACK_INVALID_INPUT_DESCRIPTION : invalidInputDescription
            );
        }
        private void OnTypeInTextValueChanged(string newValue)
        {
            // Once the trimmed value has any visible character, the warning colour and text are
            // replaced by the stored title, or by the localised default title if none has been
            // stored yet.
            if (!string.IsNullOrEmpty(newValue.Trim()) || newValue.Trim() != string.Empty)
                SetPanelTitleText(typeInPanelTitleText);
        }

        private void ValidateAndSubmitForm()
        {
            // Trimming first means input made only of spaces counts as empty and gets the empty
            // warning.
            string typedInput = typeInInputField.text.Trim();

            if (string.IsNullOrEmpty(typedInput))
            {
                string display = Localisation.GetText(freeformValidationFeedback != null
                ? freeformValidationFeedback.emptyWarning
                : FEEDBACK_EMPTY_WARNING);
                SetPanelTitleTextToWarning(display);
                submitted = false;
                return;
            }

            // For example, with languageCode "en", "Grüße" fails because ü and ß are not in the
            // English set, while with "de" it passes.
            if (IsValidInputText(typedInput) == false)
            {
                string display = Localisation.GetText(freeformValidationFeedback != null
                    ? freeformValidationFeedback.invalidInput
                    : FEEDBACK_INVALID_INPUT);
                SetPanelTitleTextToWarning(display);
                // The popup runs as a separate coroutine, so this method returns at once and does
                // not wait for it to close.
                StartCoroutine(ShowInvalidInputErrorPopup());
                submitted = false;
                return;
            }

            // On success the title is reset to the stored normal title before the answer is saved.
            SetPanelTitleText(typeInPanelTitleText);
            text = typedInput;
            submitted = true;
        }

        public string GetText()
        {
            return text;
        }

        /// <summary>
        /// Opens the VR keyboard bound to the input field only when the VR feature is on and
        /// controlVrKeyboard is set.
        /// </summary>
        public void SetupVRKeyboard()
        {
            if (AppSettings.Features.VR && controlVrKeyboard)
                vrKeyboard.Open(typeInInputField);
        }

        public void SetPanelTitleText(string setPanelTitleToThisText)
        {
            panelTitleText.color = DefaultMessageColour;
            string fallbackTitle = freeformValidationFeedback != null
                ? freeformValidationFeedback.defaultTitle
                : FEEDBACK_DEFAULT_TITLE;
            // An empty argument stores and shows the localised default title; otherwise the text
            // is used as given, not looked up.
            typeInPanelTitleText = string.IsNullOrEmpty(setPanelTitleToThisText) ? Localisation.GetText(fallbackTitle) : setPanelTitleToThisText;
            panelTitleText.text = typeInPanelTitleText;
        }

        /// <summary>
        /// Changes only the colour and text on screen; typeInPanelTitleText is kept so the normal
        /// title can be restored later.
        /// </summary>
        public void SetPanelTitleTextToWarning(string setPanelTitleToThisText)
        {
            panelTitleText.color = warningMessageColour;

            if (string.IsNullOrEmpty(setPanelTitleToThisText))
            {
                panelTitleText.text = GetRelevantWarningTitleText();
            }
            else
            {
                panelTitleText.text = setPanelTitleToThisText;
            }
        }

        private string GetRelevantWarningTitleText()
        {
            // Checks the last accepted answer, not the current field: before any successful submit
            // it gives the empty warning, afterwards the invalid-input message.
            if (string.IsNullOrEmpty(text))
            {
                return Localisation.GetText(freeformValidationFeedback != null
                    ? freeformValidationFeedback.emptyWarning
                    : FEEDBACK_EMPTY_WARNING);
            }
            else
            {
                return Localisation.GetText(freeformValidationFeedback != null
                ? freeformValidationFeedback.invalidInput
                : FEEDBACK_INVALID_INPUT);
            }
        }

        private static bool IsValidInputText(string inputText)
        {
            if (string.IsNullOrEmpty(inputText))
            {
                return false;
            }

            // The language code is read on every call, so a changed config value takes effect on
            // the next submit.
            string languageCode = ConfigManager.Get("languageCode");
            string validationRegex = string.Empty;

            switch (languageCode)
            {
                case "en":
                case "en-US":
                    validationRegex = englishInputValidationRegex;
                    break;
                case "fr":
                    validationRegex = frenchInputValidationRegex;
                    break;
                case "de":
                    validationRegex = germanInputValidationRegex;
                    break;
                // Any other code, including a missing one, uses the combined pattern.
                default:
                    validationRegex = globalInputValidationRegex;
                    break;
            }

            return Regex.IsMatch(inputText, validationRegex);
        }

        /// <summary>
        /// Builds error popup options from the localised title, description and try-again label,
        /// plus two empty strings; if no SystemUIManager instance exists, the coroutine ends
        /// without showing anything.
        /// </summary>
        private IEnumerator ShowInvalidInputErrorPopup()
        {
            string popupTitle = freeformValidationFeedback != null
                ? freeformValidationFeedback.invalidInputTitle
                : FEEDBACK_INVALID_INPUT_TITLE;

            string popupDescription = freeformValidationFeedback != null
                ? freeformValidationFeedback.invalidInputDescription
                : FEEDBACK_INVALID_INPUT_DESCRIPTION;

            SystemUIManager.PopupOptions options = new(
                Localisation.GetText(popupTitle),
                Localisation.GetText(popupDescription),
                Localisation.GetText(FEEDBACK_TRY_AGAIN),
                "",
                ""
            );

            SystemUIManager systemUI = SystemUIManager.Instance;

            if (systemUI != null)
            {
                yield return systemUI.ShowCR(SystemUIManager.UIType.Error, options);
            }
        }
    }
}
