/*
 * Fills the STAR breakdown analysis panel from the LLMBreakdownSTAR score criteria and keeps its
 * AnalysisButton in step. Init either fills the panel straight away for completed criteria, sets
 * the error statistic for failed ones, or listens for LLMPostResponseReceiveEvent while waiting.
 * The handler processes the criteria, then either fills the panel and unlocks the button or shows
 * the error, and stops listening.
 */
using Mibeza.Utility;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ScoreCriteria;

namespace Mibeza
{
    using Status = ScoreCriteria.Status;
    public class LLMBreakdownSTARPanelUI : MonoBehaviour, IAnalysisPanel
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
        AnalysisPanel panel;
        [SerializeField] LLMFeedbackUI LLMUserFeedbackUI;
        string id;
        /// <summary>
        /// The default Unknown counts as no grade on the button, so no chip or grade text shows
        /// until Setup runs.
        /// </summary>
        protected GradeType overallScore = GradeType.Unknown;
        private string stat = "";

        public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
        {
            this.analysisData = analysisData;
            this.panel = panel;
            scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.LLMBreakdownSTAR);
            id = panel.GetId();

            LLMUserFeedbackUI.InitFeedbackUI(panel.LLMFeedbackID);

            // A status outside these three cases leaves the panel empty and Ready false.
            switch (scoreCriteria.completionStatus)
            {
                case Status.Waiting:
                    EventsManager.Subscribe<LLMPostResponseReceiveEvent>(UpdateSTARResults);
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
            titleText.text = Localisation.GetText($"{analysisData.identifiable.ID}/analysis/{id}/title");
            // The criteria's grade index selects both the displayed grade and the text key. For
            // example, a CalculatedGrade of 0 gives the first entry of gradeTypesInOrder and a key
            // ending in /grade0.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];
            string descriptionIdentifier = $"{analysisData.identifiable.ID}/analysis/{id}/grade{scoreCriteria.CalculatedGrade}";
            // Session states are substituted into the localised template.
            descriptionText.text = Mustache.Replace(Localisation.GetText(descriptionIdentifier), Singleton<ScenarioManager>.Instance.currentSession.GetStates());
            ready = true;
        }

        void OnClose(UnityEngine.Events.UnityAction action)
        {
            // The user's feedback goes out before the caller's close action.
            LLMUserFeedbackUI?.SendFeedback();
            action.Invoke();
        }

        public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage)
        {
            // Listeners are never removed, so repeated calls add up.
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

        private void UpdateSTARResults(LLMPostResponseReceiveEvent e)
        {
            // Inactive buttons are included, and the match is on the id the button copied from
            // this panel.
            AnalysisButton button = FindObjectsOfType<AnalysisButton>(true).FirstOrDefault((b) => { return b.id == id; });

            ready = e.requestSuccessful;

            // The STAR helper runs on the criteria ahead of Setup, which reads its
            // CalculatedGrade.
            PerformanceAnalysisHelper.GetLLMBreakdownSTAR(scoreCriteria, out _);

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

            // The handler removes itself, so later responses are ignored.
            EventsManager.Unsubscribe<LLMPostResponseReceiveEvent>(UpdateSTARResults);
        }
    }
}
