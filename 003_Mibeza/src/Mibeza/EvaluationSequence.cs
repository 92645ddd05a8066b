/*
 * Runs a quiz or questionnaire for the selected customisation, chosen by evaluationType. The
 * timeline fetches the evaluation from the LMS service behind a spinner and exits the node if
 * nothing came back. Otherwise SetupData fills activityHandlers with prefabs and activityData with
 * per-screen data: an introduction, the questions, then a completion screen. An ActivitiesMachine
 * runs them while the timeline polls. OnContinue callbacks record answers into the event data. At
 * completion the event is posted, or a failed quiz sets needsRetry and stops the machine, so the
 * lists are rebuilt and run again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.Utility;
using I2.Loc;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Vector3 = UnityEngine.Vector3;
using Random = System.Random;
using Object = System.Object;
using Debug = UnityEngine.Debug;
using System.Diagnostics;
using Mibeza.UI;
using Mibeza.Content;
using static NetworkConnections;

namespace Mibeza
{

    public class EvaluationSequence : Sequence
    {
        /// <summary>
        /// Each member's lowercased name is compared with the raw question.type string, so MCQ
        /// matches "mcq" but not "MCQ"; Introduction and Completion are looked up by value for the
        /// screens added around the questions.
        /// </summary>
        public enum QuestionnaireTypes
        {
            Introduction,
            MCQ,
            Likert,
            Freeform,
            Completion
        }

        /// <summary>
        /// Matched the same way as QuestionnaireTypes; in a quiz only MCQ questions get data and a
        /// callback.
        /// </summary>
        public enum QuizTypes
        {
            Introduction,
            MCQ,
            Completion
        }

        /// <summary>
        /// Selects whether SetupData calls SetUpQuizData or SetUpQuestionnaireData; a value other
        /// than these two builds no screens.
        /// </summary>
        [ReadOnly] public EvaluationType evaluationType;

        /// <summary>
        /// Recreated by SetUpQuizData on each pass, filled by the MCQ callbacks, and given its
        /// score and posted as JSON by the completion callback.
        /// </summary>
        public QuizEventData quizEventData;
        /// <summary>
        /// Recreated by SetUpQuestionnaireData and filled by the MCQ, Likert and Freeform callbacks
        /// until the completion screen posts it.
        /// </summary>
        public EvaluationEventData questionnaireEventData;

        [SerializeField] private Transform UIparent;
        [SerializeField] DialogUI mainDialogUI;
        [SerializeField] GameObject waitSpinner;
        /// <summary>
        /// Searched by type with List.Find, and the prefab is read straight from the result, so
        /// every type that can occur needs an entry.
        /// </summary>
        public List<QuestionnairePrefabData> questionnairePrefabs = new List<QuestionnairePrefabData>();
        /// <summary>
        /// Searched the same way as questionnairePrefabs when building quiz screens.
        /// </summary>
        public List<QuizPrefabData> quizPrefabs = new List<QuizPrefabData>();

        [Serializable]
        public class QuestionnairePrefabData
        {
            public QuestionnaireTypes type;
            public GameObject prefab;
        }

        [Serializable]
        public class QuizPrefabData
        {
            public QuizTypes type;
            public GameObject prefab;
        }


        #region Internal Variables
        /// <summary>
        /// Prefabs for each screen, handed to ActivitiesMachine along with activityData; both lists
        /// are cleared before a retry, because SetupData appends to them.
        /// </summary>
        private List<GameObject> activityHandlers = new List<GameObject>();
        private List<ActivityData> activityData = new List<ActivityData>();
        /// <summary>
        /// Set at the start of TimelineCR and used only to build the fetch URL.
        /// </summary>
        private string locale;
        /// <summary>
        /// Copied from ContentTracker when the timeline starts; used in the fetch URL, the event
        /// data ids and the posted event.
        /// </summary>
        private string customisationID;
        /// <summary>
        /// Localisation keys passed to Localisation.GetText for the fixed screen texts.
        /// </summary>
        private const string QUESTIONNAIRE_FREEFORM_DEFAULT_ILOC = "dialog/questionnaire/freeform/default";
        private const string QUESTIONNAIRE_MCQ_SINGLE_OPTION_ILOC = "dialog/questionnaire/mcq/selectSingleOption";
        private const string QUESTIONNAIRE_MCQ_MULTIPLE_OPTIONS_ILOC = "dialog/questionnaire/mcq/selectMultipleOptions";
        private const string QUESTIONNAIRE_LIKERT_DESCRIPTION_ILOC = "dialog/questionnaire/likert/description";
        private const string QUESTIONNAIRE_COMPLETION_DESCRIPTION_ILOC = "dialog/questionnaire/completion/description";

        private const string QUIZ_COMPLETION_PASS_ILOC = "dialog/quiz/completion/passedMessage";
        private const string QUIZ_COMPLETION_FAIL_ILOC = "dialog/quiz/completion/failedMessage";

        // Internal
        bool needsRetry;
        /// <summary>
        /// A new machine is created for each pass; the quiz completion callback stops the current
        /// one, and OnDestroy disposes the last.
        /// </summary>
        ActivitiesMachine activitiesMachine;
        private EvaluationCustomisation customisationData; 
        #endregion

        #region TIMELINE
        protected override IEnumerator TimelineCR()
        {            
            locale = LocalizationManager.CurrentLanguageCode;
            customisationID = ContentTracker.selectedCustomisationID;

            

            // A missing id is reported as E004, but the timeline carries on and still fetches with
            // it.
            if (string.IsNullOrWhiteSpace(customisationID))
            {
                Debug.LogError("Could not get customisation id for evaluation");
                // Skips the current frame and keeps file and line data where available; the text
                // is passed to the error handler.
                StackTrace st = new StackTrace(1, true);
                Singleton<ErrorHandlingManager>.Instance.HandleError("E004", st.ToString());
            }

            yield return new WaitForSeconds(0.5f);
            waitSpinner.SetActive(true);
            Task<EvaluationCustomisation> evaluationCustomisationDataTask = FetchEvaluationDataFromServer();
            yield return new WaitUntil(() => evaluationCustomisationDataTask.IsCompleted);
            waitSpinner.SetActive(false);
            // Null means the fetch failed or returned no data; the dialog is hidden and the node
            // exits without running any screens.
            if (evaluationCustomisationDataTask.Result == null)
            {
                yield return mainDialogUI.HideCR();
                nodeOwner.OnExit("exit");
                yield break;
            }
            // Each pass clears stored results, rebuilds both lists from the same fetched data and
            // runs a fresh machine. A failed quiz runs again from its introduction without
            // fetching again.
            do {
                needsRetry = false;
                // Cleared here as well as in SetUpQuizData, so questionnaire runs also start with
                // no stored results.
                EvaluationResults.Clear();
                SetupData(evaluationCustomisationDataTask.Result);
                activitiesMachine = new ActivitiesMachine();
                activitiesMachine.InitialiseMachine(activityHandlers, activityData, UIparent);
                activitiesMachine.StartMachine();

                // Checked once per frame until MachineRunning turns false, either on its own or
                // after StopMachine in the quiz completion callback.
                while (activitiesMachine.MachineRunning)
                {
                    yield return null;
                }

                // Lists are emptied only when going round again; after the final pass they keep
                // their contents.
                if (needsRetry) {
                    // Clear all old data before going again
                    activityHandlers.Clear();
                    activityData.Clear();
                }
            } while (needsRetry);

            
            
            yield return mainDialogUI.HideCR();
            nodeOwner.OnExit("exit");
        }

        /// <summary>
        /// Returns null when internet is off or the response is null, after reporting an error
        /// code. TimelineCR exits the sequence on that null.
        /// </summary>
        async Task<EvaluationCustomisation> FetchEvaluationDataFromServer()
        {
            if (!AppSettings.Features.Internet)
            {
                StackTrace st = new StackTrace(1, true);
                Singleton<ErrorHandlingManager>.Instance.HandleError("E003", st.ToString());
                return null;
            }
            // The URL is built from customisationID and locale, which TimelineCR sets before
            // starting this task; only the msg field of the response is returned.
            EvaluationCustomisationResponse response = await APIHelper.Get<EvaluationCustomisationResponse>(GetCustomisationFlatRequest.Url(customisationID, locale), Service.LMS);
            if (response == null) 
            {
                StackTrace st = new StackTrace(1, true);
                 Singleton<ErrorHandlingManager>.Instance.HandleError("E004", st.ToString());
                 return null;
            }
            // If msg is null, TimelineCR handles it like a failed fetch, but no error code is
            // reported here.
            return response.msg;
        }

        void SetupData(EvaluationCustomisation evaluationCustomisation) 
        {
            customisationData = evaluationCustomisation;
            // Both setup paths append to activityHandlers and activityData, which the caller then
            // hands to a new machine.
            switch (evaluationType) {
                case EvaluationType.Quiz:
                    SetUpQuizData(customisationData);
                    break;
                case EvaluationType.Questionnaire:
                    SetUpQuestionnaireData(customisationData);
                    break;
            }
        }
        #endregion

        #region QUIZ
        /// <summary>
        /// Builds the quiz screens: an introduction, one prefab per question found by lowercased
        /// type, MCQ data and scoring callbacks, and a completion screen holding the pass
        /// threshold. Every question adds a prefab, but only MCQ questions add data.
        /// </summary>
        public void SetUpQuizData(EvaluationCustomisation quizCustomisation)
        {
            quizEventData = new QuizEventData();
            quizEventData.id = customisationID;
            // Gives the lowercase string "quiz" as the event type.
            quizEventData.type = EvaluationType.Quiz.ToString().ToLower();
            EvaluationResults.Clear();

            int totalQuestions = quizCustomisation.questions.Count;
            // A missing pass percentage becomes 0. Because a score of 0 is not below 0, the
            // completion check then never asks for a retry.
            int passPercentage = quizCustomisation.passPercentage == null ? 0 : (int)quizCustomisation.passPercentage;
            ShowQuizIntroduction(quizCustomisation.title, quizCustomisation.description);
            for (int i = 0; i < quizCustomisation.questions.Count; i++)
            {
                EvaluationQuestion question = quizCustomisation.questions[i];
                string questionType = question.type;
                QuizPrefabData quizPrefabData = quizPrefabs.Find(x => x.type.ToString().ToLower() == questionType);

                // Added before the type check, so a non-MCQ question still adds its prefab.
                activityHandlers.Add(quizPrefabData.prefab);

                if (questionType == QuizTypes.MCQ.ToString().ToLower())
                {
                    // currentQuestionNumber counts from 1, so the third question (i = 2) shows as
                    // 3 of questionsTotal.
                    QuizMCQData quizMcqData = new QuizMCQData()
                    {
                        id = question.id,
                        title = question.text,
                        options = question.options,
                        currentQuestionNumber = i + 1,
                        questionsTotal = totalQuestions,
                        showAnswers = quizCustomisation.showAnswers,
                        parent = mainDialogUI.gameObject
                    };

                    // Expects a dictionary with optionID, optionText and score keys; the indexer
                    // throws if one is missing. The question used is this iteration's own local
                    // copy.
                    quizMcqData.OnContinue += delegate(string id, Object value)
                    {
                        if (value is Dictionary<string, string>)
                        {
                            Dictionary<string,string> valueDictionary = (Dictionary<string, string>)value; 
                            MCQResponseData response = new MCQResponseData()
                            {
                                questionID = question.id,
                                questionText = question.text,
                                type = QuizTypes.MCQ.ToString().ToLower(),
                                answers = new List<string>(){ valueDictionary["optionID"] },
                                answersText = new List<string>(){ valueDictionary["optionText"] }
                            };
                            quizEventData.responses.Add(response);

                            // The score string is stored under the id the screen passes back, and
                            // is logged through SaveResults.
                            SaveResults(id, valueDictionary["score"]);
                        }
                        else
                        {
                            Debug.LogError($"value must be Dictionary<string, string> instead of {value.GetType()}");
                        }
                    };
                    activityData.Add(quizMcqData);
                }
            }
            // Added after the loop, so completion always comes after every question screen.
            ShowQuizCompletion(passPercentage);
        }

        void ShowQuizIntroduction(string title, string description)
        {
            // Added before the loop in SetUpQuizData, so it is the first screen.
            var quizPrefab = quizPrefabs.Find(x => x.type == QuizTypes.Introduction);

            QuizIntroductionData quizMcqData = new QuizIntroductionData()
            {
                id = customisationID,
                title = title,
                description = description,
                parent = mainDialogUI.gameObject
            };
            activityData.Add(quizMcqData);
            activityHandlers.Add(quizPrefab.prefab);
        }

        public void ShowQuizCompletion(int quizPassPercentage)
        {
            var quizPrefab = quizPrefabs.Find(x => x.type == QuizTypes.Completion);
            // With a threshold of 0 the pass message is empty, but the fail message is always set;
            // this screen uses the fixed id "completion", not the customisation id.
            QuizCompletionData quizCompletionData = new QuizCompletionData()
            {
                id =  "completion",
                passedMessage = quizPassPercentage == 0? "" : Localisation.GetText(QUIZ_COMPLETION_PASS_ILOC, true),
                failedMessage = Localisation.GetText(QUIZ_COMPLETION_FAIL_ILOC, true),
                passPercentage = quizPassPercentage,
                parent = mainDialogUI.gameObject
            };
            // Gets the final score as a float. With a threshold of 70, a score of 69.5 sets
            // needsRetry and stops the machine, which ends the polling loop in TimelineCR and
            // starts a rebuild; a score of 70 stores the score and posts the quiz event.
            quizCompletionData.OnContinue += delegate(string id, Object value)
            {
                if (value is float)
                {
                    float score = (float)value;

                    quizEventData.score = score;
                    if (score < quizPassPercentage)
                    {
                        Debug.Log("User failed the quiz. Restarting...");
                        needsRetry = true;
                        // activitiesMachine is the instance created for the current pass in
                        // TimelineCR.
                        activitiesMachine.StopMachine();
                    }
                    else
                    {
                        SendEvaluationEvent(quizEventData.ToJson());
                    }
                }
                else
                {
                    Debug.LogError($"QuizCompletionData must send a float for score instead of {value.GetType()}");
                }
            };
            activityData.Add(quizCompletionData);
            activityHandlers.Add(quizPrefab.prefab);
        }

        #endregion

        #region Questionnaire
        /// <summary>
        /// Builds the questionnaire screens in the same order as the quiz. Here MCQ, Likert and
        /// Freeform questions each get data and a callback. No answer is scored; responses only
        /// build up in questionnaireEventData until the completion screen posts it.
        /// </summary>
        public void SetUpQuestionnaireData(EvaluationCustomisation questionnaireCustomisation)
        {            
            questionnaireEventData = new EvaluationEventData()
            {
                id = customisationID,
                type = EvaluationType.Questionnaire.ToString().ToLower()
            };

            int totalQuestions = questionnaireCustomisation.questions.Count;
            ShowQuestionnaireIntroduction(questionnaireCustomisation.title, questionnaireCustomisation.description);
            for (int i = 0; i < questionnaireCustomisation.questions.Count; i++)
            {
                EvaluationQuestion question = questionnaireCustomisation.questions[i];
                string questionType = question.type;
                QuestionnairePrefabData questionnairePrefabData = questionnairePrefabs.Find(x => x.type.ToString().ToLower() == questionType);

                // Added for every question, including types that add no data below.
                activityHandlers.Add(questionnairePrefabData.prefab);

                if (questionType == QuestionnaireTypes.MCQ.ToString().ToLower())
                {
                    // Both texts are looked up for every MCQ question, though only one is used.
                    string singleQuestionDescription = Localisation.GetText(QUESTIONNAIRE_MCQ_SINGLE_OPTION_ILOC, true);
                    string multipleQuestionDescription = Localisation.GetText(QUESTIONNAIRE_MCQ_MULTIPLE_OPTIONS_ILOC, true);
                    // A missing answerLimit becomes a limit of 1.
                    QuestionnaireMCQData questionnaireMcqData = new QuestionnaireMCQData()
                    {
                        id = question.id,
                        title = question.text,
                        description = question.answerLimit != 1 ? multipleQuestionDescription : singleQuestionDescription,
                        options = question.options,
                        answerLimit = question.answerLimit != null ? (int)question.answerLimit : 1,
                        currentQuestionNumber = i + 1,
                        questionsTotal = totalQuestions,
                        parent = mainDialogUI.gameObject
                    };
                    
                    // Receives the chosen option ids. Each id is mapped back to its option text,
                    // with an empty string for an id not in question.options, so answers and
                    // answersText keep the same length and order.
                    questionnaireMcqData.OnContinue += delegate(string id, Object value)
                    {
                        if (value is List<string>)
                        {
                            List<string> answers = (List<string>)value;
                            List<string> answersText = new List<string>();
                            foreach (string answer in answers)
                            {
                                EvaluationOption foundOption = question.options.Find(x => x.id == answer);
                                answersText.Add(foundOption != null ? foundOption.text : string.Empty);
                            }
                            MCQResponseData response = new MCQResponseData()
                            {
                                questionID = question.id,
                                questionText = question.text,
                                type = QuestionnaireTypes.MCQ.ToString().ToLower(),
                                answers = answers,
                                answersText = answersText
                            };
                            questionnaireEventData.responses.Add(response);
                        }
                        else
                        {
                            Debug.LogError($"value must be List<string> instead of {value.GetType()}");
                        }
                    };
                    activityData.Add(questionnaireMcqData);
                }
                // Separate if checks rather than else-if; the lowercased names differ, so a type
                // matches at most one branch.
                if (questionType == QuestionnaireTypes.Likert.ToString().ToLower())
                {
                    QuestionnaireLikertData questionnaireLikertData = new QuestionnaireLikertData()
                    {
                        id = question.id,
                        title = question.text,
                        description = Localisation.GetText(QUESTIONNAIRE_LIKERT_DESCRIPTION_ILOC, true),
                        currentQuestionNumber = i + 1,
                        questionsTotal = totalQuestions,
                        parent = mainDialogUI.gameObject
                    };
                    // Likert answers arrive as a boxed int and are stored unchanged.
                    questionnaireLikertData.OnContinue += delegate(string id, Object value)
                    {
                        if (value is int)
                        {
                            LikertResponseData response = new LikertResponseData()
                            {
                                questionID = question.id,
                                questionText = question.text,
                                type = QuestionnaireTypes.Likert.ToString().ToLower(),
                                answer = (int)value
                            };
                            questionnaireEventData.responses.Add(response);
                            
                        }
                        else
                        {
                            Debug.LogError($"value must be int instead of {value.GetType()}");
                        }
                    };
                    activityData.Add(questionnaireLikertData);
                }
                if (questionType == QuestionnaireTypes.Freeform.ToString().ToLower())
                {
                    QuestionnaireFreeformData questionnaireFreeformData = new QuestionnaireFreeformData()
                    {
                        id = question.id,
                        title = question.text,
                        description = Localisation.GetText(QUESTIONNAIRE_FREEFORM_DEFAULT_ILOC, true),
                        currentQuestionNumber = i + 1,
                        questionsTotal = totalQuestions,
                        parent = mainDialogUI.gameObject
                    };
                    // Freeform answers arrive as a string and are stored as typed.
                    questionnaireFreeformData.OnContinue += delegate(string id, Object value)
                    {
                        if (value is string)
                        {
                            FreeformResponseData response = new FreeformResponseData()
                            {
                                questionID = question.id,
                                questionText = question.text,
                                type = QuestionnaireTypes.Freeform.ToString().ToLower(),
                                answer = (string)value
                            };
                            questionnaireEventData.responses.Add(response);
                        }
                        else
                        {
                            Debug.LogError($"value must be string instead of {value.GetType()}");
                        }

                    };
                    activityData.Add(questionnaireFreeformData);
                }
            }
            // Added after the loop, so it always comes last.
            ShowQuestionnaireCompletion();
        }

        /// <summary>
        /// Added first, before any question screen.
        /// </summary>
        void ShowQuestionnaireIntroduction(string title, string description)
        {
            var questionnairePrefab = questionnairePrefabs.Find(x => x.type == QuestionnaireTypes.Introduction);

            QuestionnaireIntroductionData questionnaireMcqData = new QuestionnaireIntroductionData()
            {
                id = customisationID,
                title = title,
                description = description,
                parent = mainDialogUI.gameObject
            };
            activityData.Add(questionnaireMcqData);
            activityHandlers.Add(questionnairePrefab.prefab);
        }

        /// <summary>
        /// Has no pass threshold, so finishing a questionnaire never causes a retry.
        /// </summary>
        void ShowQuestionnaireCompletion()
        {
            var questionnairePrefab = questionnairePrefabs.Find(x => x.type == QuestionnaireTypes.Completion);
            QuestionnaireCompletionData questionnaireCompletionData = new QuestionnaireCompletionData()
            {
                id = "completion",
                description = Localisation.GetText(QUESTIONNAIRE_COMPLETION_DESCRIPTION_ILOC, true),
                parent = mainDialogUI.gameObject
            };
            // The value passed back is ignored; continuing always posts the collected responses.
            questionnaireCompletionData.OnContinue += delegate(string id, Object value)
            {
                SendEvaluationEvent(questionnaireEventData.ToJson());
            };
            activityData.Add(questionnaireCompletionData);
            activityHandlers.Add(questionnairePrefab.prefab);
        }
        #endregion

        /// <summary>
        /// Logs the pair through BSLogger before adding it to EvaluationResults.
        /// </summary>
        private void SaveResults(string id, string value)
        {
            BSLogger.Log("Save results for id: "+ id+ " value: "+ value);
            EvaluationResults.Add(id, value);
        }
        
        /// <summary>
        /// Posted against the current pathway unit id and customisation id; nothing is sent while
        /// ReportingManager.Handler is null.
        /// </summary>
        void SendEvaluationEvent(string jsonData)
        {
            ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Posted, ContentTracker.selectedUniquePathwayUnitID, jsonData, customisationID);
        }

        /// <summary>
        /// Disposes the machine from the last pass, if one was ever created.
        /// </summary>
        void OnDestroy()
        {
            activitiesMachine?.Dispose();
        }
    }
}
