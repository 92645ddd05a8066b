/*
 * Runs a single-answer multiple-choice question from QuizMCQData. PopulateOptions creates one
 * button per option; clicking one records its ID, points and text and enforces single selection,
 * and the submit button is enabled only while an option is selected. With showAnswers on, the
 * first press marks the right and wrong choices and turns the button into Continue, and the second
 * press hides the dialog and raises continue with the recorded values. With showAnswers off, the
 * first press does that directly.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using Mibeza.Activities;
using Paroxe.PdfRenderer;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using DG.Tweening;

public class QuizMCQDialogUI : EvaluationDialog
{
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text questionCounter;
    [SerializeField] private TMP_Text submissionFeedbackText;
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text buttonLabelText;

    [SerializeField] private GameObject MCQoptionPrefab;
    [SerializeField] private GameObject optionsList;
    
    /// <summary>
    /// Set by ShowAnswers; it decides whether the next button press reveals the answers or
    /// continues.
    /// </summary>
    private bool answersShown = false;
    
    private const string QUIZ_MCQ_POSITIVE_FEEDBACK_ILOC = "dialog/quiz/mcq/positiveFeedback";
    private const string QUIZ_MCQ_NEGATIVE_FEEDBACK_ILOC = "dialog/quiz/mcq/negativeFeedback";
    private const string QUIZ_MCQ_SUBMIT_BUTTON_ILOC = "dialog/quiz/mcq/submitButton";
    private const string QUIZ_MCQ_CONTINUE_BUTTON_ILOC = "dialog/quiz/mcq/continueButton";

    [SerializeField] private List<MCQOption> MCQoptions = new List<MCQOption>();
    [SerializeField] private List<MCQOption> selectedMCQoptions = new List<MCQOption>();
    
    /// <summary>
    /// Written by the last option clicked and sent with the continue event as optionID, score and
    /// optionText.
    /// </summary>
    private string optionIDToSend;
    private int scoreToSend;
    private string optionTextToSend;

    [ReadOnly] public QuizMCQData data;

    public override void Show(Action onComplete = null)
    {
        base.Show(onComplete);
    }

    public override void Hide(Action onComplete = null)
    {
        base.Hide(onComplete);
    }

    private void Start()
    {
        SetUp();
        
        // Populate info using the accociated data
        PopulateHeader(data);
        PopulateOptions();

        // setup input event handling
        Resize(data.parent.GetComponent<RectTransform>(), GetComponent<RectTransform>());
        button.onClick.AddListener(() =>
        {
            // First press, when answers are to be revealed: mark the options and stay open.
            if (!answersShown && data.showAnswers)
            {
                ShowAnswers();
            }
            else
            {
                Hide(() =>
                {
                    // Score is sent as a string, for example "1" for the correct option.
                    if(answersShown || !data.showAnswers) data.RaiseContinueEvent(data.id, new Dictionary<string, string>(){{"optionID", optionIDToSend},{"score", scoreToSend.ToString()},{"optionText", optionTextToSend}});
                });                
            }
        });
    }
    
    
    
    private void SetUp()
    {
        buttonLabelText.text = Localisation.GetText(QUIZ_MCQ_SUBMIT_BUTTON_ILOC);
        // Disabled until SetButtonSelectedState marks an option as selected.
        button.interactable = false;
        submissionFeedbackText.text = "";
    }
    
    private void ShowAnswers()
    {
        foreach (var MCQoption in MCQoptions)
        {
            // Locks every option, so the choice cannot change once answers are shown.
            MCQoption.GetComponent<Button>().interactable = false;
            
            if (MCQoption.IsSelected)
            {
                // An option is correct only when it is worth exactly 1 point. For example, if the
                // chosen option has 0 points, it turns Wrong with the negative feedback, and the
                // 1-point option is still marked Correct by the branch below.
                if (MCQoption.quizOptionPoints == 1)//correct!
                {
                    Mibeza.Audio.AudioController.Instance.PlayUI(Mibeza.Audio.UISounds.CorrectObservation);
                    MCQoption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Correct);
                    submissionFeedbackText.text = Localisation.GetText(QUIZ_MCQ_POSITIVE_FEEDBACK_ILOC);
                }
                else
                {
                    Mibeza.Audio.AudioController.Instance.PlayUI(Mibeza.Audio.UISounds.IncorrectObservation);
                    MCQoption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Wrong);
                    submissionFeedbackText.text = Localisation.GetText(QUIZ_MCQ_NEGATIVE_FEEDBACK_ILOC);
                }
            }
            else if (MCQoption.quizOptionPoints == 1)
            {
                // Shows the correct answer the player did not pick.
                MCQoption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Correct);
            }
        }

        answersShown = true;
        buttonLabelText.text = Localisation.GetText(QUIZ_MCQ_CONTINUE_BUTTON_ILOC);
    }

    private void PopulateHeader(EvaluationData data)
    {
        PopulateHeader(titleText, descriptionText, questionCounter, data);
    }

    private void PopulateOptions()
    {
        // Removes any children already in the list, so only generated options remain.
        foreach (Transform child in optionsList.transform)
        {
            Destroy(child.gameObject);
        }
        
        foreach (var option in data.options)
        {
            GameObject MCQoptionGameObject = Instantiate(MCQoptionPrefab, optionsList.transform);
            MCQoptionGameObject.SetActive(true);
            MCQOption mcqOption = MCQoptionGameObject.GetComponent<MCQOption>();

            // Copied so ShowAnswers can judge the option without going back to the data.
            mcqOption.quizOptionPoints = option.points;
            
            MCQoptions.Add(mcqOption);
            
            //add button listener
            MCQoptionGameObject.GetComponent<Button>().onClick.AddListener(delegate
            {
                // The foreach variable is new on each pass, so each listener keeps its own option.
                optionIDToSend = option.id;
                scoreToSend = option.points;
                optionTextToSend = option.text;
                SetButtonSelectedState(mcqOption);
                    } );
            
            mcqOption.PopulateOptionText(option.text);
        }
    }

    private void SetButtonSelectedState(MCQOption mcqOption)
    {
        // Clicking an option toggles it: an unselected one becomes the only selection, and a
        // selected one is cleared.
        if (!mcqOption.IsSelected)
        {
            mcqOption.IsSelected = true;
            
            // Clears any other selection, so at most one option is selected at a time.
            foreach (MCQOption otherOption in MCQoptions)
            {
                if (otherOption != mcqOption && otherOption.IsSelected)
                {
                    otherOption.IsSelected = false;
                    otherOption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Normal);
                }
            }
            mcqOption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Selected);
            
            button.interactable = true;
        }
        else
        {
            mcqOption.IsSelected = false;
            mcqOption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Normal);
            
            // With nothing selected, nothing can be submitted.
            button.interactable = false;
        }
    }
    
    public override void SetData(ActivityData _data)
    {
        // Must be QuizMCQData and set before Start, which reads data directly.
        data = _data as QuizMCQData;
    }
}
