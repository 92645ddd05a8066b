/*
 * Shows one assessment from the current report as a button whose look follows its status and
 * grade. SetupButton looks up the assessment by ID in the report held by ReportManager and paints
 * the button, and UpdateButtonUI can be called again later to repaint it. Only a parsed grade with
 * Status.Ok gives an unlocked button, and every other path locks it with a message. Clicking hands
 * the assessment to the DynamicAnalyticsSequence passed to SetupButton, so SetupButton must run
 * before the first click.
 */
using Mibeza;
using Mibeza.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class DynamicAnalysisButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private Image gradeChipFill;
        [SerializeField] private Image gradeChipParent;
        [SerializeField] private Image lockIcon;
        [SerializeField] private GameObject busyOverlay;
        [SerializeField] private Button button;
        /// <summary>
        /// GetGradeConfig looks these up by grade. A grade with no entry still gives an unlocked
        /// button, but with no chip.
        /// </summary>
        [SerializeField] private DynamicAnalysisButtonUIConfig[] gradeConfigs;

        private const string infoTextIlocKey = "analytics/infoText";
        private string id;
        private Assessment assessment;
        private DynamicAnalyticsSequence sequence;

        /// <summary>
        /// With the voiceAlternativeInput setting on, only these assessment types keep their real
        /// status, and all others show as not processed.
        /// </summary>
        private List<AssessmentType> allowedTypesForVoiceAlternative = new List<AssessmentType>() { AssessmentType.LLM, AssessmentType.Keyword, AssessmentType.Fillers };

        private void Awake()
        {
            // The handler is registered once in Awake, so repeated SetupButton calls don't stack
            // click handlers.
            button.onClick.AddListener(OnButtonClick);
        }

        public void SetupButton(string assessmentID, DynamicAnalyticsSequence sequence)
        {
            id = assessmentID;
            // This may be null if the report has no such ID, in which case UpdateButtonUI logs the
            // problem and leaves the UI untouched.
            assessment = Singleton<ReportManager>.Instance.report.GetAssessmentByID(assessmentID);
            this.sequence = sequence;
            UpdateButtonUI();
        }

        public void DisplaySpinner(bool enabled)
        {
            busyOverlay.SetActive(enabled);
        }

        public void UpdateButtonUI()
        {
            if (assessment == null)
            {
                Debug.LogError($"Assessment with ID {id} not found.");
                return;
            }

            title.text = assessment.title;
            Status status = assessment.status;

            if (ConfigManager.GetBool("voiceAlternativeInput", false) && !allowedTypesForVoiceAlternative.Contains(assessment.type))
            {
                status = Status.NotProcessed;
            }

            // A grade that fails to parse or parses to NotProcessed overrides any status, so
            // Status.Ok reaches HandleStatusOk only with a usable grade. For example, a gradeType
            // of "NotProcessed" with status Ok shows the locked not-processed text.
            if (!TryParseGrade(out var parsedGrade) || parsedGrade == Grade.NotProcessed)
            {
                status = Status.NotProcessed;
            }

            switch (status)
            {
                case Status.Ok:
                    HandleStatusOk();
                    break;
                case Status.NotProcessed:
                    // The arguments mean not interactable, lock shown, no spinner and no chip.
                    // Every non-Ok status uses this same locked state.
                    SetCommonUIState(false, true, false, false);
                    SetInfoText(Localisation.GetText("analytics/not_processed"));
                    break;
                case Status.Failed:
                    SetCommonUIState(false, true, false, false);
                    SetInfoText(Localisation.GetText("analytics/failed"));
                    BSLogger.Log($"Analysis failed: {assessment.id}", BSLogger.LogClassification.Error);
                    break;
                default:
                    SetCommonUIState(false, true, false, false);
                    SetInfoText(Localisation.GetText("analytics/failed"));
                    break;
            }
        }

        private void HandleStatusOk()
        {
            // The grade is parsed again rather than reusing the value from UpdateButtonUI. The
            // earlier check means this succeeds whenever it is reached from there.
            if (TryParseGrade(out Grade parsedGrade))
            {
                DynamicAnalysisButtonUIConfig gradeConfig = GetGradeConfig(parsedGrade);
                if (gradeConfig != null)
                {
                    // The button is unlocked with the grade chip shown, coloured and sized from
                    // the matching config, alongside the assessment's own grade text.
                    SetCommonUIState(true, false, false, true);
                    gradeChipFill.color = gradeConfig.chipColour;
                    gradeChipFill.rectTransform.sizeDelta = gradeConfig.chipFillLength;
                    gradeChipFill.rectTransform.anchoredPosition = new Vector2(3, 3);
                    SetInfoText(assessment.gradeText);
                }
                else
                {
                    SetCommonUIState(true, false, false, false);
                    SetInfoText(GetInfoTextForNoGrade(assessment.type));
                }
            }
        }

        private bool TryParseGrade(out Grade parsedGrade)
        {
            // Enum.TryParse matches Grade member names or numeric strings. A failure is logged on
            // every call and yields NotProcessed.
            if (!Enum.TryParse(assessment.gradeType, out parsedGrade))
            {
                BSLogger.Log($"Failed to parse grade: {assessment.gradeType}", BSLogger.LogClassification.Error);
                parsedGrade = Grade.NotProcessed;
                return false;
            }
            return true;
        }

        private string GetInfoTextForNoGrade(AssessmentType type)
        {
            // Every type gets the generic feedback text except LLM, which gets its own key.
            string text = Localisation.GetText("analytics/infoText/genericFeedback");

            switch (type)
            {
                case AssessmentType.LLM:
                    text = Localisation.GetText("analytics/infoText/LLMFeedback");
                    break;
                case AssessmentType.Keyword:
                  break;
                case AssessmentType.Gaze:
                  break;
                case AssessmentType.Fillers:
                  break;
                case AssessmentType.Gestures:
                  break;
                case AssessmentType.BodyLanguage:
                  break;
                case AssessmentType.VocalVolume:
                  break;
                case AssessmentType.VocalPitch:
                  break;
                case AssessmentType.Length:
                  break;
                case AssessmentType.WordsPerMinute:
                  break;
                case AssessmentType.HandMovement:
                  break;
            }

            return text; 
        }

        /// <summary>
        /// The lockIcon parameter shadows the field, hence the use of this.lockIcon below.
        /// </summary>
        private void SetCommonUIState(bool interactable, bool lockIcon, bool busyOverlayVisible, bool chipVisible)
        {
            button.interactable = interactable;
            this.lockIcon.gameObject.SetActive(lockIcon);
            busyOverlay.SetActive(busyOverlayVisible);
            gradeChipParent.gameObject.SetActive(chipVisible);
        }

        private void OnButtonClick()
        {
            sequence.OpenAnalysisPanel(assessment);
        }

        private void SetInfoText(string text)
        {
            infoText.text = text;
        }

        private DynamicAnalysisButtonUIConfig GetGradeConfig(Grade grade)
        {
            // A linear search, so the first config with a matching grade wins, and null means none
            // matches.
            foreach (var config in gradeConfigs)
            {
                if (config.grade == grade)
                {
                    return config;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class DynamicAnalysisButtonUIConfig
    {
        public Grade grade;
        public Color chipColour;
        public Vector2 chipFillLength;
    }
}
