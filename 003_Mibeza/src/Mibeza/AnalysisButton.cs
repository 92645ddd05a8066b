/*
 * Drives one analysis list button from the state of the panel it opens. Setup stores the panel,
 * its config and the grade colour and length tables, sets the localised title and paints the
 * button from the panel's Ready flag. The panel later calls OnScoreCriteriaComplete or
 * OnScoreCriteriaFailed when its web result arrives, and both repaint the button and hide the
 * spinner. Each repaint reads the panel's current OverallScore, Statistic and hide flags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows;
using static ScoreCriteria;

namespace Mibeza
{
    public class AnalysisButton : MonoBehaviour
    {
        /// <summary>
        /// Copied from the panel's id in Setup, and the LLM panels find their button by comparing
        /// this value.
        /// </summary>
        public string id;
        public TextMeshProUGUI title;
        public TextMeshProUGUI overallScoreText;
        public TextMeshProUGUI statsText;
        public Image gradeChipFill;
        public Image gradeChip;
        public Image buttonBG;
        public IAnalysisPanel attachedPanel;
        public AnalysisData linkedAnalysisData;
        public GameObject busyOverlay;
        Button buttonComponent;
        /// <summary>
        /// Indexed by the integer value of GradeType, as is gradeChipFillLengths, so each needs an
        /// entry for every grade a panel can report, in enum order.
        /// </summary>
        public Color[] gradeColors;
        public Vector2[] gradeChipFillLengths;
        AnalysisPanel currentPanel;


        public void Setup(IAnalysisPanel analysisPanel, AnalysisPanel panel, AnalysisData analysisData, Color[] gradeColoursInput, Vector2[] chipFillLengthsInput)
        {
            id = panel.GetId();

            buttonComponent = GetComponent<Button>();
            attachedPanel = analysisPanel;
            linkedAnalysisData = analysisData;
            gradeColors = gradeColoursInput;
            gradeChipFillLengths = chipFillLengthsInput;
            currentPanel = panel;

            // The key has the form <identifiable ID>/analysis/<panel id>/button.
            title.text = Localisation.GetText($"{analysisData.identifiable.ID}/analysis/{panel.GetId()}/button");
            UpdateButtonAppearanceAndInteraction(attachedPanel.Ready);
        }

        public void DisplaySpinner(bool enabled)
        {
            busyOverlay.SetActive(enabled);
        }

        public void OnScoreCriteriaComplete()
        {
            UpdateButtonAppearanceAndInteraction(true);
            DisplaySpinner(false);
        }

        public void OnScoreCriteriaFailed()
        {
            UpdateButtonAppearanceAndInteraction(false);
            DisplaySpinner(false);
        }

        /// <summary>
        /// For web-backed panels that are not Ready yet, the spinner is switched on here, and only
        /// the two callbacks above switch it off. Interactability follows the argument rather than
        /// the panel, so Setup passes Ready and the callbacks pass true or false.
        /// </summary>
        public void UpdateButtonAppearanceAndInteraction(bool scoreCriteriaComplete = false)
        {
            if (attachedPanel.UsesWebResponse())
            {
                if (!attachedPanel.Ready)
                {
                    DisplaySpinner(true);
                }
            }

            buttonComponent.interactable = scoreCriteriaComplete;
            statsText.text = attachedPanel.Statistic;
            gradeChipFill.color = GetChipFillColorForGrade(attachedPanel.OverallScore);
            gradeChipFill.rectTransform.sizeDelta = GetChipFillLengthForGrade(attachedPanel.OverallScore);
            gradeChipFill.rectTransform.anchoredPosition = new Vector2(2, 2);
            buttonBG.color = GetButtonColorForGrade(attachedPanel.OverallScore);

            // None, Unknown and Model get no grade text or chip, so a panel still holding its
            // default Unknown lands here.
            bool invalidScore = attachedPanel.OverallScore == GradeType.None || attachedPanel.OverallScore == GradeType.Unknown || attachedPanel.OverallScore == GradeType.Model;

            if (invalidScore)
            {
                overallScoreText.text = "";
                gradeChip.gameObject.SetActive(false);
            }
            else
            {
                overallScoreText.text = Localisation.GetText($"{linkedAnalysisData.identifiable.ID}/analysisMain/grade{attachedPanel.OverallScore}");
                gradeChip.gameObject.SetActive(true);
            }

            // This is applied after the branch above, so the chip shows only when the score is
            // valid and the panel does not set hideBar.
            gradeChip.gameObject.SetActive(!currentPanel.hideBar && !invalidScore);
            overallScoreText.gameObject.SetActive(!currentPanel.hideGradeTitles);
            statsText.gameObject.SetActive(!currentPanel.hideStatsText);
        }

        private Color GetButtonColorForGrade(GradeType grade)
        {
            // colorOverride replaces the grade lookup with the panel's own tint, and
            // GetChipFillColorForGrade does the same with barColor.
            if (currentPanel.colorOverride)
            {
                return currentPanel.buttonTintColor;
            }

            return gradeColors[(int)grade];
        }

        private Color GetChipFillColorForGrade(GradeType grade)
        {
            if (currentPanel.colorOverride)
            {
                return currentPanel.barColor;
            }

            return gradeColors[(int)grade];
        }

        private Vector2 GetChipFillLengthForGrade(GradeType grade)
        {
            return gradeChipFillLengths[(int)grade];
        }
    }
}
