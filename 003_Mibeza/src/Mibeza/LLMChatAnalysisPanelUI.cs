/*
 * Fills the LLM chat analysis panel from the criteria whose ID is the first entry of the panel's
 * usingScoreCriterias, and reports readiness to the matching AnalysisButton. Unlike the breakdown
 * panels, the description is the criteria's resultString as given, the button statistic comes from
 * a localised key, and the feedback widget is optional, controlled by panel.useLLMFeedback.
 * Waiting criteria subscribe to LLMPostResponseReceiveEvent and are filled when the response
 * arrives.
 */
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ScoreCriteria;

namespace Mibeza
{
    using Status = ScoreCriteria.Status;
    public class LLMChatAnalysisPanelUI : MonoBehaviour, IAnalysisPanel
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
        protected GradeType overallScore = GradeType.Unknown;
        private string stat = "";

        public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
        {
            this.analysisData = analysisData;
            this.panel = panel;
            // usingScoreCriterias needs at least one entry, and any further entries are not read
            // here.
            scoreCriteria = analysisUIConfig.GetScoreCriteriaByTypeAndID(ScoreCriteriaType.LLMChatAnalysis, panel.usingScoreCriterias[0]);
            id = panel.GetId();

            if (panel.useLLMFeedback)
            {
                LLMUserFeedbackUI.InitFeedbackUI(panel.LLMFeedbackID);

            }
            else
            {
                // The widget is hidden rather than initialised when feedback is off, and OnClose
                // checks the same flag before sending.
                LLMUserFeedbackUI.gameObject.SetActive(false);
            }


            switch (scoreCriteria.completionStatus)
            {
                case Status.Waiting:
                    EventsManager.Subscribe<LLMPostResponseReceiveEvent>(UpdateChatUI);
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
            // As an example of the index, a CalculatedGrade of 1 selects the second entry of
            // gradeTypesInOrder.
            overallScore = scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade];

            descriptionText.text = scoreCriteria.resultString;
            // This is set only on success, so the button shows this localised text as its
            // statistic, and on failure it shows the error text instead.
            stat = Localisation.GetText($"{analysisData.identifiable.ID}/analysis/{id}/stat");

            ready = true;
        }

        void OnClose(UnityEngine.Events.UnityAction action)
        {
            if (panel.useLLMFeedback)
            {
                LLMUserFeedbackUI?.SendFeedback();

            }
            action.Invoke();
        }

        public void SetCloseAction(UnityEngine.Events.UnityAction action, bool actAsAHomePage)
        {
            backButton.onClick.AddListener(() => { OnClose(action); });

            // custom close button text
            TextMeshProUGUI buttonText = backButton.GetComponentInChildren<TextMeshProUGUI>();
            // A label child is optional, and without one the button text stays as authored.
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

        private void UpdateChatUI(LLMPostResponseReceiveEvent e)
        {
            // Inactive buttons are found too, matched on the id copied from this panel in
            // AnalysisButton.Setup.
            AnalysisButton button = FindObjectsOfType<AnalysisButton>(true).FirstOrDefault((b) => { return b.id == id; });

            // Ready mirrors the request result, so a failed response leaves the panel not Ready.
            ready = e.requestSuccessful;

            // The chat criteria are processed before Setup reads their grade and resultString.
            PerformanceAnalysisHelper.GetLLMChatAnalysis(scoreCriteria, out _);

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

            // Only one response is handled, because the handler removes itself after it runs.
            EventsManager.Unsubscribe<LLMPostResponseReceiveEvent>(UpdateChatUI);
        }
    }
}
