using System.Collections.Generic;
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of a module's steps, with the views that their code looks up.
    /// </summary>
    public static class StepPrefabs
    {
        public static GameObject Staging()
        {
            return LaunchPrefabs.Sequence<ChangeStagingSequence>("Staging");
        }

        public static GameObject Watch()
        {
            return LaunchPrefabs.Sequence<WatchSequence>("Watch");
        }

        public static GameObject GenericCaptions()
        {
            return LaunchPrefabs.Sequence<GenericCaptionsSequence>("GenericCaptions");
        }

        /// <summary>
        /// The conversation: the options dialog (its "List" of Option1..4, each answering
        /// ButtonClicked(i), and the "StatusMessage"), the feedback and response popups, the
        /// congratulations, the review checklist (a row a wrong answer, with its tick or cross and
        /// a Replay button answering ButtonClicked(1 + row)) and the replay panel.
        /// </summary>
        public static GameObject Conversation()
        {
            var prefab = Views.Prefab("Conversation");
            var conversation = prefab.AddComponent<ConversationSequence>();
            Views.Set(conversation, "addonsHolder", Views.Object("Addons", prefab.transform).transform);
            var options = Views.Dialog(prefab.transform, "Options", 0);
            options.gameObject.AddComponent<PositionForUser>();
            var list = Views.Object("List", options.transform).transform;
            for (int i = 0; i < 4; i++)
                Views.Button(list, "Option" + (i + 1), "", options.ButtonClicked, i);
            Views.Text(options.transform, "StatusMessage");
            conversation.optionsDialog_NoVR = options;
            conversation.optionsDialog_VR = options;
            conversation.feedbackUI = Views.Dialog(prefab.transform, "Feedback", 2);
            conversation.feedbackUI.transform.Find("Button2").gameObject.SetActive(false);
            conversation.responseUI = Views.Dialog(prefab.transform, "Response", 1);
            conversation.congratsUI = Views.Dialog(prefab.transform, "Congratulations", 1);
            conversation.reviewUI = Views.Dialog(prefab.transform, "Review", 1);
            var checklist = Views.Add<ChecklistUI>(conversation.reviewUI.transform, "Checklist").transform;
            for (int i = 0; i < 4; i++)
            {
                var row = Views.Panel(checklist, "Item" + (i + 1)).transform;
                Views.Text(row, "Text");
                Views.Text(row, "Tick", "\u2713");
                Views.Text(row, "Cross", "\u2717");
                Views.Button(row, "Replay", Localisation.GetText("steps/replay"), conversation.reviewUI.ButtonClicked, i + 1);
            }
            var replay = Views.Panel(prefab.transform, "Replay").gameObject.AddComponent<PopupUI>();
            Views.Text(replay.transform, "Response");
            conversation.replayUI = replay;
            Views.Set(conversation, "replayAnimator", replay.gameObject.AddComponent<Animator>());
            return prefab;
        }

        /// <summary>
        /// The observation: instructions, the countdown (its animation calls ChangeNumber each
        /// second), the flag notices, the on-screen flag button and the category buttons (left
        /// Positive, right Negative) each with the lives counter, the out-of-lives dialog (start
        /// again, keep watching), the replay panel, the popup after a replay and the results (Retry,
        /// Continue, and the table whose rows replay their moment).
        /// </summary>
        public static GameObject Observation()
        {
            var prefab = Views.Prefab("Observation");
            var observation = prefab.AddComponent<ObservationSequence>();
            observation.instructionsNoVRUI = Views.Dialog(prefab.transform, "Instructions", 1);
            observation.instructionsVRUI = observation.instructionsNoVRUI;
            observation.briefDialog = Views.Dialog(prefab.transform, "Brief", 2);
            observation.notificationUI = Annotation(prefab.transform, "Notification");
            observation.alreadyIdentified = Annotation(prefab.transform, "AlreadyIdentified");

            var countdown = Views.Add<CountdownUI>(prefab.transform, "Countdown");
            Views.Set(countdown, "countTextElement", Views.Text(countdown.transform, "Count"));
            var animator = countdown.gameObject.AddComponent<Animator>();
            for (int second = 1; second <= 3; second++)
                animator.AddEvent("Start", second, "ChangeNumber");
            Views.Set(countdown, "animator", animator);
            Views.Set(observation, "countdownUI", countdown);

            var flag = Views.Panel(prefab.transform, "FlagButton").gameObject.AddComponent<PopupUI>();
            Views.Text(flag.transform, "singleCategoryText");
            UnityEventTools.AddBoolPersistentListener(Views.Button(flag.transform, "Flag", Localisation.GetText("steps/flag")).onClick, observation.Press_NeutralButton, false);
            LivesCounter(flag.transform);
            observation.onScreenButtonUI = flag;
            observation.onScreenButtonUIVR = flag;

            var categories = Views.Panel(prefab.transform, "CategorySelection").gameObject.AddComponent<PopupUI>();
            foreach (string layout in new[] { "ButtonsLayoutIcon", "ButtonsLayoutText" })
            {
                var buttons = Views.Object(layout, categories.transform).transform;
                var left = Views.Button(buttons, "LeftButton", "");
                UnityEventTools.AddBoolPersistentListener(left.onClick, observation.Press_PositiveButton, false);
                var right = Views.Button(buttons, "RightButton", "");
                UnityEventTools.AddBoolPersistentListener(right.onClick, observation.Press_NegativeButton, false);
                Views.Add<Image>(left.transform, "Icon");
                Views.Add<Image>(right.transform, "Icon");
            }
            LivesCounter(categories.transform);
            observation.categorySelectionUI = categories;
            observation.categorySelectionUIVR = categories;

            observation.outOfLivesUI = Views.Dialog(prefab.transform, "OutOfLives", 2);
            Views.Texts(observation.outOfLivesUI.transform, "steps/outOfLives/header", "steps/outOfLives/text", "steps/outOfLives/again", "steps/outOfLives/watch");

            var replay = Views.Panel(prefab.transform, "Replay").gameObject.AddComponent<PopupUI>();
            Views.Text(replay.transform, "Rewind", Localisation.GetText("steps/rewind")).gameObject.AddComponent<SimpleRotater>();
            observation.replayUI = replay;
            observation.annotationUI = Views.Dialog(prefab.transform, "Annotation", 1);
            Label(observation.annotationUI.transform, "Button1", "CONTINUE");

            observation.reviewUI = Views.Dialog(prefab.transform, "Review", 2);
            Label(observation.reviewUI.transform, "Button1", "steps/retry");
            Label(observation.reviewUI.transform, "Button2", "CONTINUE");
            Results(observation.reviewUI.transform);
            Views.Set(observation, "correctIcon", new Sprite());
            Views.Set(observation, "incorrectIcon", new Sprite());
            return prefab;
        }

        static void Label(Transform dialog, string button, string term)
        {
            dialog.Find(button).GetComponentInChildren<TextMeshProUGUI>(true).text = Localisation.GetText(term);
        }

        /// <summary>
        /// A notice whose "Close" animation ends with it hidden.
        /// </summary>
        static AnnotationUI Annotation(Transform parent, string name)
        {
            var annotation = Views.Add<AnnotationUI>(parent, name);
            Views.Text(annotation.transform, "Text");
            annotation.gameObject.AddComponent<Animator>().AddEvent("Close", 0.3f, nameof(HiddenByClip.Hide));
            annotation.gameObject.AddComponent<HiddenByClip>();
            return annotation;
        }

        static void LivesCounter(Transform parent)
        {
            var counter = Views.Object("Lives Counter", parent);
            counter.AddComponent<Animator>();
            Views.Text(counter.transform, "Lives Label", Localisation.GetText("steps/lives"));
            Views.Text(counter.transform, "Lives Text");
        }

        /// <summary>
        /// The results table ("Content"): its title and text, a grid, and two titled columns; each
        /// row a button with its title.
        /// </summary>
        static void Results(Transform review)
        {
            var table = Views.Add<TableUI>(review, "Content");
            Views.Set(table, "titleText", Views.Text(table.transform, "Title"));
            Views.Set(table, "descriptionText", Views.Text(table.transform, "Description"));
            var row = Views.Prefab("Row");
            row.AddComponent<Image>();
            row.AddComponent<Button>();
            row.AddComponent<BSButton>();
            var item = row.AddComponent<TableItem>();
            item.title = Views.Text(row.transform, "Title");
            item.image = Views.Add<Image>(row.transform, "Icon");
            Views.Set(table, "gridParent", Views.Object("Grid", table.transform, false).transform);
            Views.Set(table, "gridItem", item);
            Views.Set(table, "maxGridItems", 6);
            var columns = Views.Object("Columns", table.transform, false).transform;
            Views.Set(table, "columnsParent", columns);
            Views.Set(table, "leftTitle", Views.Text(columns, "LeftTitle"));
            Views.Set(table, "rightTitle", Views.Text(columns, "RightTitle"));
            Views.Set(table, "columns", new[] { Views.Object("Left", columns).transform, Views.Object("Right", columns).transform });
            Views.Set(table, "columnItem", item);
            Views.Set(table, "maxColumnItems", 6);
        }

        /// <summary>
        /// The survey with its survey UI (a SurveyNode may name another UI to use instead).
        /// </summary>
        public static GameObject Survey()
        {
            var prefab = LaunchPrefabs.Sequence<SurveySequence>("Survey");
            prefab.GetComponent<SurveySequence>().surveyUI = SurveyUI(Views.Object("SurveyUI", prefab.transform));
            return prefab;
        }

        /// <summary>
        /// The Likert survey UI that a SurveyNode names as its override (the name marks the mode):
        /// a survey UI whose handler records each rating for the branch.
        /// </summary>
        public static GameObject LikertSurveyUI()
        {
            var prefab = Views.Prefab("SurveyUI_Likert");
            var handler = SurveyUI(prefab).gameObject.AddComponent<LikertSurveyHandler>();
            Views.Set(handler, "pressedSprite", new Sprite());
            Views.Set(handler, "notPressedSprite", new Sprite());
            return prefab;
        }

        /// <summary>
        /// A survey's dialog: its title, instructions, and the "Content" (with its Animator) that
        /// holds the question, the range's ends, the "Options" that the score buttons are made in
        /// and the response; Continue confirms the rating, Skip shows for a skippable survey.
        /// </summary>
        static SurveyUI SurveyUI(GameObject go)
        {
            go.AddComponent<CanvasGroup>();
            var ui = go.AddComponent<SurveyUI>();
            Views.Text(ui.transform, "Title");
            Views.Text(ui.transform, "Instructions");
            var content = Views.Object("Content", ui.transform);
            Views.Text(content.transform, "QuestionText");
            Views.Text(content.transform, "RangeLow");
            Views.Object("Options", content.transform);
            Views.Text(content.transform, "RangeHigh");
            var response = content.AddComponent<ShownByAnimator>();
            response.animator = content.AddComponent<Animator>();
            response.parameter = "Response";
            response.target = Views.Text(content.transform, "Response").gameObject;
            var score = ButtonPrefab("Score");
            score.AddComponent<Animator>();
            Views.Set(ui, "scoreButtonPrefab", score);
            var next = Views.Button(ui.transform, "Continue", Localisation.GetText("CONTINUE"), ui.UserSelectConfirmation);
            next.interactable = false;
            Views.Set(ui, "continueButton", next);
            Views.Set(ui, "skipButton", Views.Button(ui.transform, "Skip", Localisation.GetText("SKIP")));
            return ui;
        }

        /// <summary>
        /// The feedback dialog: header, question, the options (a toggle each, made from the
        /// option prefab) and Submit.
        /// </summary>
        public static GameObject Feedback()
        {
            var prefab = LaunchPrefabs.Sequence<FeedbackSequence>("Feedback");
            var feedback = prefab.GetComponent<FeedbackSequence>();
            feedback.dialogUI = Views.Dialog(prefab.transform, "Dialog", 0);
            feedback.headerText = Views.Text(feedback.dialogUI.transform, "Header");
            feedback.questionText = Views.Text(feedback.dialogUI.transform, "Question");
            feedback.optionsHolder = Views.Object("Options", feedback.dialogUI.transform).transform;
            var option = Views.Prefab("Option");
            option.AddComponent<Toggle>();
            option.AddComponent<Animator>();
            Views.Text(option.transform, "Label");
            feedback.optionButtonPrefab = option;
            Views.Set(feedback, "submitButton", Views.Button(feedback.dialogUI.transform, "Submit", Localisation.GetText("steps/submit")));
            return prefab;
        }

        /// <summary>
        /// The review: its intro popup, the self-assessment survey, and the review dialog with the
        /// average and grade, a checklist row a question (its title and rating; a click answers
        /// ButtonClicked(1 + row)) and Finish (ButtonClicked(0)).
        /// </summary>
        public static GameObject Review()
        {
            var prefab = LaunchPrefabs.Sequence<ReviewSequence>("Review");
            var review = prefab.GetComponent<ReviewSequence>();
            Views.Set(review, "popupUI", Views.Dialog(prefab.transform, "Intro", 1));
            Views.Set(review, "surveyUI", SurveyUI(Views.Object("SurveyUI", prefab.transform)));
            var dialog = Views.Dialog(prefab.transform, "ReviewUI", 1);
            Label(dialog.transform, "Button1", "steps/review/finish");
            Views.Text(dialog.transform, "AverageLabel", Localisation.GetText("steps/review/average"));
            Views.Text(dialog.transform, "Average");
            Views.Text(dialog.transform, "Grade");
            var checklist = Views.Add<ChecklistUI>(dialog.transform, "Checklist").transform;
            for (int i = 0; i < 4; i++)
            {
                var row = Views.Panel(checklist, "Item" + (i + 1));
                row.gameObject.AddComponent<Image>();
                var button = row.gameObject.AddComponent<Button>();
                row.gameObject.AddComponent<BSButton>();
                UnityEventTools.AddIntPersistentListener(button.onClick, dialog.ButtonClicked, i + 1);
                Views.Text(row.transform, "Title");
                Views.Add<Image>(Views.Object("Rating", row.transform).transform, "Stars");
            }
            Views.Set(review, "reviewUI", dialog);
            Views.Set(review, "starIcons", new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() });
            return prefab;
        }

        /// <summary>
        /// The evaluation: the spinner while the questions are fetched, and the quiz's activities
        /// (introduction, a multiple-choice question, completion with its score), each made under
        /// "Activities".
        /// </summary>
        public static GameObject Evaluation()
        {
            var prefab = LaunchPrefabs.Sequence<EvaluationSequence>("Evaluation");
            var evaluation = prefab.GetComponent<EvaluationSequence>();
            Views.Set(evaluation, "mainDialogUI", Views.Dialog(prefab.transform, "Dialog", 0));
            Views.Set(evaluation, "UIparent", Views.Object("Activities", prefab.transform).transform);
            Views.Set(evaluation, "waitSpinner", Views.Text(prefab.transform, "Spinner", Localisation.GetText("LOADING")).gameObject);
            evaluation.transform.Find("Spinner").gameObject.SetActive(false);
            evaluation.quizPrefabs.Add(new EvaluationSequence.QuizPrefabData { type = EvaluationSequence.QuizTypes.Introduction, prefab = QuizIntroduction() });
            evaluation.quizPrefabs.Add(new EvaluationSequence.QuizPrefabData { type = EvaluationSequence.QuizTypes.MCQ, prefab = QuizQuestion() });
            evaluation.quizPrefabs.Add(new EvaluationSequence.QuizPrefabData { type = EvaluationSequence.QuizTypes.Completion, prefab = QuizCompletion() });
            return prefab;
        }

        /// <summary>
        /// An activity's prefab: its handler, and the dialog (of type T) that it shows.
        /// </summary>
        static T Activity<T>(string name, out GameObject prefab) where T : EvaluationDialog
        {
            prefab = Views.Prefab(name);
            var dialog = Views.Dialog<T>(prefab.transform, "Dialog", 0);
            Views.Set(prefab.AddComponent<EvaluationHandler>(), "questionnaireDialogUI", dialog);
            return dialog;
        }

        static GameObject QuizIntroduction()
        {
            var dialog = Activity<QuizIntroductionDialogUI>("QuizIntroduction", out var prefab);
            var content = Views.Panel(dialog.transform, "Content");
            Views.Set(dialog, "contentCanvas", content);
            Views.Set(dialog, "titleText", Views.Text(content.transform, "QuizTitle"));
            Views.Set(dialog, "descriptionText", Views.Text(content.transform, "QuizDescription"));
            Views.Set(dialog, "button", Views.Button(content.transform, "Start", Localisation.GetText("steps/quiz/start")));
            return prefab;
        }

        /// <summary>
        /// A question: its title, counter and options (each an MCQOption button), the feedback
        /// after Submit, and the Submit/Continue button.
        /// </summary>
        static GameObject QuizQuestion()
        {
            var dialog = Activity<QuizMCQDialogUI>("QuizMCQ", out var prefab);
            Views.Set(dialog, "questionCounter", Views.Text(dialog.transform, "Counter"));
            Views.Set(dialog, "titleText", Views.Text(dialog.transform, "Question"));
            Views.Set(dialog, "descriptionText", Views.Text(dialog.transform, "QuestionDescription"));
            Views.Set(dialog, "optionsList", Views.Object("Options", dialog.transform));
            var option = ButtonPrefab("Option");
            var mcq = option.AddComponent<MCQOption>();
            Views.Set(mcq, "optionsText", option.transform.Find("Text").GetComponent<TextMeshProUGUI>());
            Views.Set(mcq, "tick", Views.Add<Image>(option.transform, "Tick"));
            Views.Set(mcq, "animator", option.AddComponent<Animator>());
            Views.Set(dialog, "MCQoptionPrefab", option);
            Views.Set(dialog, "submissionFeedbackText", Views.Text(dialog.transform, "Feedback"));
            var button = Views.Button(dialog.transform, "Submit", "");
            Views.Set(dialog, "button", button);
            Views.Set(dialog, "buttonLabelText", button.GetComponentInChildren<TextMeshProUGUI>());
            return prefab;
        }

        static GameObject QuizCompletion()
        {
            var dialog = Activity<QuizCompletionDialogUI>("QuizCompletion", out var prefab);
            Views.Text(dialog.transform, "ScoreLabel", Localisation.GetText("steps/quiz/score"));
            Views.Set(dialog, "finalScoreText", Views.Text(dialog.transform, "Score"));
            Views.Set(dialog, "finalMessageText", Views.Text(dialog.transform, "Message"));
            Views.Set(dialog, "button", Views.Button(dialog.transform, "Next", ""));
            return prefab;
        }

        /// <summary>
        /// A GenericPopup's prefab: a dialog whose title and text the GPTextHandler fills from
        /// "&lt;id&gt;/title" and "&lt;id&gt;/text", and whose buttons the GPButtonSpawner makes, one for each
        /// of the node's buttons, labelled "&lt;id&gt;/&lt;button&gt;".
        /// </summary>
        public static GameObject Popup(string name)
        {
            var prefab = Views.Prefab(name);
            var sequence = prefab.AddComponent<GenericPopupSequence>();
            sequence.dialogUI = Views.Dialog(prefab.transform, "Dialog", 0);
            var dialog = sequence.dialogUI.transform;
            var texts = dialog.gameObject.AddComponent<GPTextHandler>();
            texts.textFields.Add(Field("title", dialog.Find("Title")));
            texts.textFields.Add(Field("text", dialog.Find("Description")));
            Views.Set(texts, "paginatedTextFields", new List<LinkedTextPages>());
            var spawner = dialog.gameObject.AddComponent<GPButtonSpawner>();
            spawner.buttonParent = Views.Object("Buttons", dialog).transform;
            spawner.buttonPrefab = ButtonPrefab("PopupButton");
            return prefab;
        }

        static GPTextHandler.TextFieldClass Field(string suffix, Transform text)
        {
            return new GPTextHandler.TextFieldClass { translationSuffix = suffix, textField = text.GetComponent<TextMeshProUGUI>() };
        }

        /// <summary>
        /// A button prefab for code that spawns buttons: the button with its "Text" label.
        /// </summary>
        public static GameObject ButtonPrefab(string name)
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<Image>();
            prefab.AddComponent<Button>();
            Views.Text(prefab.transform, "Text");
            prefab.AddComponent<BSButton>();
            return prefab;
        }
    }

    /// <summary>
    /// Stands for the last key of an animation clip that leaves its object hidden: the clip's
    /// animation event calls Hide.
    /// </summary>
    public class HiddenByClip : MonoBehaviour
    {
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stands for an Animator state that shows a part of its view while a bool parameter is set.
    /// </summary>
    public class ShownByAnimator : MonoBehaviour
    {
        public Animator animator;
        public string parameter;
        public GameObject target;

        void Update()
        {
            target.SetActive(animator.GetBool(parameter));
        }
    }
}
