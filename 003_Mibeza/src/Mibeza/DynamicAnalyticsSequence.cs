using DG.Tweening;
using System.Collections;
using Mibeza.UI;
using Mibeza.Utility;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    /// <summary>
    /// Posts the learner's submission, then shows either a paged grid of assessment buttons or an
    /// error panel. It stays open until the exit or error button is pressed.
    /// </summary>
    public class DynamicAnalyticsSequence : Sequence
    {
        [SerializeField] private CanvasGroup loadingPanel;
        // Panel for the main menu
        [SerializeField] private CanvasGroup mainPanel;
        // Error panel that will pop up on any loading or internet ealures
        [SerializeField] private CanvasGroup errorPanel;
        //panel used for expanded detailed analysis
        [SerializeField] private CanvasGroup analysisPanel;
        //Report data is packed in 'dialogUI'
        [SerializeField] private DialogUI dialogUI;
        [SerializeField] private Button exitButton;
        //Close button reserved for closing analytics panel
        [SerializeField] private Button closeAnalysisButton;
        [SerializeField] private Button errorButton;
        [SerializeField] private TextMeshProUGUI popupTitle;
        //single page of buttons to show all
        [SerializeField] private Transform buttonsHolder;
        [SerializeField] private Transform analysisPanelHolder;
        [SerializeField] private Pagination pagination;

        [SerializeField] private GameObject buttonPrefab;
        [SerializeField] private GameObject buttonsPagePrefab;
        [SerializeField] private GameObject analysisPanelPrefab;

        // Internal
        bool userRequestedExit;
        private ReportManager reportManager;
        private GameObject instantiatedAnalysisPanel;

        /// <summary>
        /// Buttons per page. For example, 13 assessments give ceil(13 / 6) = 3 pages holding 6, 6
        /// and 1.
        /// </summary>
        private const int MAX_GRID_SIZE = 6;

        #region TIMELINE
        /// <summary>
        /// Panels are reset and listeners added before the post starts, so only the loading panel
        /// is visible while waiting.
        /// </summary>
        protected override IEnumerator TimelineCR()
        {
            Init();
            SetLoadingScreen(true);
            // Polled until completed. Reading Result afterwards rethrows if the task faulted.
            var task = Singleton<ReportManager>.Instance.PostSubmission();
            yield return new WaitUntil(() => task.IsCompleted);
            yield return dialogUI.ShowCR();

           // Check if submission is successful or not.
            if (task.Result)
            {
                mainPanel.gameObject.SetActive(true);
                PopulateButtons();
                // The title is read only on success, after the report was posted.
                popupTitle.text = reportManager.report.title;
            }

            // Else show the error panel.
            else
            {
                errorPanel.gameObject.SetActive(true);
            }
            // The loading fade is delayed 0.5s, so the result panel is already in place when it
            // clears.
            SetLoadingScreen(false);
            while (!userRequestedExit)
            {
                yield return null;
            }
            yield return dialogUI.HideCR();
        }

        public override bool ShouldSkip()
        {
            return false;
        }

        public override bool AllowUserSkip()
        {
            return true;
        }
        #endregion

        //This function is called by the button from analysis section. Opens up a detailed view of the coressponding assessment.
        public void OpenAnalysisPanel(Assessment assessment)
        {
            //Spawn a detailed analytics panel.
            instantiatedAnalysisPanel = Instantiate(analysisPanelPrefab, analysisPanelHolder);

            //Setup the data and callbacks.
            DynamicAnalysisPanel currentPanel = instantiatedAnalysisPanel.GetComponent<DynamicAnalysisPanel>();

            //Make the panel visible.
            analysisPanel.gameObject.SetActive(true);
            // Alpha is zeroed before SetupPanel and the fade, so the new content never shows at
            // full opacity for a frame.
            analysisPanel.alpha = 0f;
            currentPanel.SetupPanel(assessment, this);
            analysisPanel.DOFade(endValue: 1f, duration: 0.1f);

            //Fade out main panel.
            mainPanel.DOFade(endValue: 0f, duration: 0.1f).OnComplete(() =>
            {
                // Deactivated only after the fade ends, so the fade is visible.
                mainPanel.gameObject.SetActive(false);
            });
        }

        //This function will be called from the DynamicAnalysisButtons script.
        public void ChangeCloseAnalyticsButtonState(bool stateValue)
        {
            closeAnalysisButton.gameObject.SetActive(stateValue);
        }
        /// <summary>
        /// Mirror of OpenAnalysisPanel. The main panel is activated at alpha 0 and faded in while
        /// the analysis panel fades out.
        /// </summary>
        private void CloseAnalysisPanel()
        {
            mainPanel.gameObject.SetActive(true);
            mainPanel.alpha = 0f;
            mainPanel.DOFade(endValue: 1f, duration: 0.1f);
            analysisPanel.DOFade(endValue: 0f, duration: 0.1f).OnComplete(() =>
            {
                analysisPanel.gameObject.SetActive(false);
            });

            //Destroy the detailed analytics panel.
            Destroy(instantiatedAnalysisPanel);
        }

        /// <summary>
        /// Hides all panels and adds button listeners. Listeners are added with AddListener, so
        /// each call to Init adds another set.
        /// </summary>
        void Init()
        {
            mainPanel.gameObject.SetActive(false);
            errorPanel.gameObject.SetActive(false);
            loadingPanel.gameObject.SetActive(false);
            analysisPanel.gameObject.SetActive(false);

            reportManager = Singleton<ReportManager>.Instance;

            exitButton.onClick.AddListener(() =>
            {
                userRequestedExit = true;
            });

            errorButton.onClick.AddListener(() =>
            {
                userRequestedExit = true;
            });

            closeAnalysisButton.onClick.AddListener(() =>
            {
                CloseAnalysisPanel();
            });
        }

        /// <summary>
        /// Spawn pages of 6 buttons each and then populate them.
        /// </summary>
        void PopulateButtons()
        {
            //Find how many horizontal layout groups we need to spawn
            float totalAssessments = reportManager.report.GetTotalAssessmentCount;
            // The count is a float so the division keeps its fraction before rounding up. Integer
            // division would drop a partial page.
            int pageCount = Mathf.CeilToInt((totalAssessments / MAX_GRID_SIZE));

            //Spawn pages of buttons
            List<Transform> buttonPages = new List<Transform>();
            for (int i = 0; i < pageCount; i++)
            {
                GameObject go = Instantiate(buttonsPagePrefab, buttonsHolder);
                buttonPages.Add(go.transform);
            }

            //Instantiate the buttons in the right horizontal layout group and fill its data in.
            int buttonsPageIndex = 0;
            int buttonCount = 0;
            // Fills pages in report order. The page index and the section and assessment iteration
            // must cover the same total as GetTotalAssessmentCount, or buttonPages runs out of
            // range.
            foreach (Section section in reportManager.report.sections)
            {
                foreach (Assessment assessment in section.assessments)
                {
                    //Spawn the button as the child of the correct scroll rect content.
                    GameObject go = Instantiate(buttonPrefab, buttonPages[buttonsPageIndex]);
                    DynamicAnalysisButton buttonScript = go.GetComponent<DynamicAnalysisButton>();
                    buttonScript.SetupButton(assessment.id, this);
                    buttonCount++;

                    //Swap to next page.
                    if(buttonCount >= MAX_GRID_SIZE)
                    {
                        buttonCount = 0;
                        buttonsPageIndex++;
                    }
                }
            }
            
            //Init the pagination.
            pagination.Setup();
        }

        //Play fade in fade out animation on the scren for the loading panel.
        void SetLoadingScreen(bool state)
        {
            if (state)
            {
                // Other UI menus are blocked while loading and are allowed again only when the
                // fade out completes.
                ApplicationUI.allowUIMenus = false;
                loadingPanel.gameObject.SetActive(true);
                loadingPanel.alpha = 0f;
                loadingPanel.DOFade(endValue: 1f, duration: 0.1f);
            }

            else
            {
                loadingPanel.DOFade(endValue: 0f, duration: 0.2f).SetDelay(0.5f).OnComplete(() =>
                {
                    loadingPanel.gameObject.SetActive(false);
                    ApplicationUI.allowUIMenus = true;
                });
            }
        }
    }
}
