/*
 * Shows a language-model answer panel for analysis data. Init reads the LLMModelAnswer score
 * criterion and branches on its status: Completed fills the panel now, Failed sets an error
 * statistic, and Waiting subscribes to the response event. UpdateModelAnswer handles the first
 * event, fills the panel or sets the error, tells the matching AnalysisButton, and unsubscribes.
 * Ready, OverallScore and Statistic give the resulting state through the IAnalysisPanel members.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza
{
    public class LLMModelAnswerPanelUI : MonoBehaviour, IAnalysisPanel
    {
        public Button backButton;
        string id;
        public TextMeshProUGUI descriptionText;
        public TextMeshProUGUI titleText;
        [SerializeField] LLMFeedbackUI LLMUserFeedbackUI;
        private bool ready;
        /// <summary>
        /// Stays Unknown until Setup copies the first grade from the criterion.
        /// </summary>
        protected ScoreCriteria.GradeType overallScore = ScoreCriteria.GradeType.Unknown;
        private string stat = "";
        public Sprite icon;
        public Sprite selectedicon;
        private ScoreCriteria scoreCriteria;

        private AnalysisData analysisData;
        public bool Ready => ready;
        public Sprite Icon => icon;
        public Sprite SelectedIcon => selectedicon;
        public ScoreCriteria.GradeType OverallScore => overallScore;
        public string Statistic => stat;

        public void Init(AnalysisData analysisData, AnalysisPanel panel, AnalysisUIConfig analysisUIConfig)
        {
            this.analysisData = analysisData;
            scoreCriteria = analysisUIConfig.GetScoreCriteriaByType(ScoreCriteriaType.LLMModelAnswer);
            id = panel.GetId();
            LLMUserFeedbackUI.InitFeedbackUI(panel.LLMFeedbackID);
            //Check if the score criteria are failed/succeeded, or if it is waiting for the response
            switch (scoreCriteria.completionStatus)
            {
                case ScoreCriteria.Status.Waiting:
                    //In this case we need to wait for the llmm respond event
                    EventsManager.Subscribe<LLMPostResponseReceiveEvent>(UpdateModelAnswer);
                    break;
                case ScoreCriteria.Status.Failed:
                    stat = AnalysisPanelUIHelper.SetErrorStatusText();
                    break;
                case ScoreCriteria.Status.Completed:
                    Setup();
                    break;
            }

        }

        void Setup()
        {
            if (analysisData != null && analysisData.identifiable != null)
            {
                titleText.text = Localisation.GetText(analysisData.identifiable.ID + "/analysis/" + id + "/title");
            }
            // Only the first entry of gradeTypesInOrder is used as the overall score.
            overallScore = scoreCriteria.gradeTypesInOrder[0];
            descriptionText.text = scoreCriteria.resultString;

            ready = true;
        }

        void OnClose(UnityAction action)
        {
            // Feedback is sent before the close action runs.
            LLMUserFeedbackUI?.SendFeedback();
            action.Invoke();
        }

        public void SetCloseAction(UnityAction action, bool actAsAHomePage)
        {
            // Each call adds another listener, so calling it twice runs the close action twice per
            // click.
            backButton.onClick.AddListener(() => OnClose(action));
            var text = backButton.GetComponentInChildren<TextMeshProUGUI>();
            if (!text) return;
            text.text = Localisation.GetText(actAsAHomePage ? "CONTINUE" : "BACK");
        }

        public bool UsesWebResponse()
        {
            return true;
        }

        void UpdateModelAnswer(LLMPostResponseReceiveEvent e)
        {
            // Inactive objects are included in the search, and the button is matched by the panel
            // id set in Init.
            var analysisButton = FindObjectsOfType<AnalysisButton>(true).FirstOrDefault(b => b.id == id);
            ready = e.requestSuccessful;
            PerformanceAnalysisHelper.GetLLMModelAnswer(scoreCriteria, out string _);
            if (e.requestSuccessful)
            {
                Setup();
                analysisButton.OnScoreCriteriaComplete();
            }
            else
            {
                stat = AnalysisPanelUIHelper.SetErrorStatusText();
                analysisButton.OnScoreCriteriaFailed();
            }
            // Unsubscribes after the first response, so later events don't update this panel.
            EventsManager.Unsubscribe<LLMPostResponseReceiveEvent>(UpdateModelAnswer);
        }

        /// <summary>
        /// Explicit interface member passing this component's GameObject to the IAnalysisPanel
        /// contract.
        /// </summary>
        GameObject IAnalysisPanel.gameObject => this.gameObject;
    }
}
