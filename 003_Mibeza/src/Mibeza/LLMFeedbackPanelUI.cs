/*
 * Fills the general LLM feedback panel from the LLMFeedback score criteria and keeps its
 * AnalysisButton in step. Init chooses between filling the panel now, recording an error
 * statistic, or waiting for LLMPostResponseReceiveEvent. The handler processes the criteria, fills
 * the panel on success, and then unlocks the button or marks it failed. The description is the
 * criteria's resultString, and the statistic stays empty unless the criteria fails.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ScoreCriteria;

namespace Mibeza
{
    using Status = ScoreCriteria.Status;
    public class LLMFeedbackPanelUI : MonoBehaviour, IAnalysisPanel
    {
        public Button backButton;
        public TextMeshProUGUI descriptionText;
        public TextMeshProUGUI titleText;

        #region IAnalysisPanel
        public bool Ready => ready;
        public Sprite Icon => icon;
        public Sprite SelectedIcon => selectedicon;
        GameObject IAnalysisPanel.gameObject => base.gameObject;
        public GradeType OverallScore => overallScore;
        public string Statistic => stat;
        #endregion

        private bool ready = false;
        public Sprite icon, selectedicon;
        ScoreCriteria scoreCriteria;
        AnalysisData analysisData;
        [SerializeField] LLMFeedbackUI LLMUserFeedbackUI;
        string id;
        protected GradeType overallScore = GradeType.Unknown;
        /// <summary>
        /// This stays empty until a failure sets the error text, because Setup never changes it.
        /// </summary>
        private string stat = "";

        public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
        {
            this.analysisData = analysisData;
            scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.LLMFeedback);
            id = panel.GetId();

            LLMUserFeedbackUI.InitFeedbackUI(panel.LLMFeedbackID);

            switch (scoreCriteria.completionStatus)
            {
                case Status.Waiting:
                    EventsManager.Subscribe<LLMPostResponseReceiveEvent>(UpdateFeedback);
                    break;
                case Status.Failed:
                    stat = AnalysisPanelUIHelper.SetErrorStatusText(true);
                    break;
                case Status.Completed:
                    Setup();
                    break;
            }
        }

        void Setup()
        {
            // Null-conditional access means that with no analysisData or identifiable, the key
            // simply begins with /analysis/.
            titleText.text = Localisation.GetText($"{analysisData?.identifiable?.ID}/analysis/{id}/title");
            // gradeTypesInOrder must have more entries than the value of CalculatedGrade, which
            // indexes it directly.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];
            descriptionText.text = scoreCriteria.resultString;
            ready = true;
        }

        /// <summary>
        /// Lets subclasses set Ready directly without going through Setup.
        /// </summary>
        protected void SetReady(bool value)
        {
            ready = value;
        }

        void OnClose(UnityEngine.Events.UnityAction action)
        {
            // Feedback goes out before the supplied close action is invoked.
            LLMUserFeedbackUI?.SendFeedback();
            action.Invoke();
        }


        public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage)
        {
            // Listeners accumulate across calls.
            backButton.onClick.AddListener(() => { OnClose(action); });

            // custom close button text
            TextMeshProUGUI buttonText = backButton.GetComponentInChildren<TextMeshProUGUI>();
            if (!buttonText)
            {
                return;
            }
            buttonText.text = Localisation.GetText(actAsAHomePage ? "CONTINUE" : "BACK");
        }

        public bool UsesWebResponse()
        {
            return true;
        }

        private void UpdateFeedback(LLMPostResponseReceiveEvent e)
        {
            // Finds the button by this panel's id, including inactive buttons.
            AnalysisButton button = FindObjectsOfType<AnalysisButton>(true).FirstOrDefault((b) => { return b.id == id; });

            ready = e.requestSuccessful;

            // The criteria are processed here before Setup reads them.
            PerformanceAnalysisHelper.GetLLMFeedbackResult(scoreCriteria, out _);

            if (e.requestSuccessful)
            {
                Setup();
                button.OnScoreCriteriaComplete();
            }
            else
            {
                stat = AnalysisPanelUIHelper.SetErrorStatusText(true);
                button.OnScoreCriteriaFailed();
            }

            // After this, the panel ignores later responses.
            EventsManager.Unsubscribe<LLMPostResponseReceiveEvent>(UpdateFeedback);
        }
    }
}
