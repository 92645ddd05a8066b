/*
 * Shows a multiple-choice questionnaire item with one button per option and sends the IDs of the
 * chosen options when submitted. Start reads the answer mode from data.answerLimit, fills the
 * header, builds the options and sizes the dialog. Every created option goes into MCQoptions in
 * data order, while selectedMCQoptions tracks the current picks and decides whether the submit
 * button is enabled. With a limit of 1 a new pick replaces the old one; with any other limit picks
 * toggle, and picks beyond the limit are ignored.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Activities;

public class QuestionnaireMCQDialogUI : EvaluationDialog
{
    [SerializeField] List<MCQOption> MCQoptions = new List<MCQOption>();
    [SerializeField] List<MCQOption> selectedMCQoptions = new List<MCQOption>();

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text questionCounter;
    [SerializeField] private GameObject MCQoptionPrefab;
    [SerializeField] private GameObject optionsList;
    [SerializeField] private Button button;

    private bool singleChoiceAnswerMode;

    [ReadOnly] public QuestionnaireMCQData data;

    #region Show/Hide
    
    public override void Show(Action onComplete = null)
    {
        base.Show(onComplete);
    }

    public override void Hide(Action onComplete = null)
    {
        base.Hide(onComplete);
    }

    #endregion
    
    #region Unity Lifecycle Calls

    private void Start()
    {
        button.interactable = false;
        SetAnswerMode();
        PopulateHeader(data);
        PopulateOptions();
        Resize(data.parent.GetComponent<RectTransform>(), this.GetComponent<RectTransform>());
        button.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                data.RaiseContinueEvent(data.id, GetSelectedAnswersList());
            });
        });
    }

    /// <summary>
    /// Walks MCQoptions rather than the selection list, so IDs come out in data order: picking C
    /// and then A sends A before C.
    /// </summary>
    private List<string> GetSelectedAnswersList()
    {
        var selectedAnswersList = new List<string>();
        
        foreach (MCQOption option in MCQoptions)
        {
            if (option.IsSelected)
            {
                selectedAnswersList.Add(option.answerID);
            }
        }
        return selectedAnswersList;
    }
    

    private void SetAnswerMode()
    {
        singleChoiceAnswerMode = data.answerLimit == 1;
    }

    #endregion

    #region Data related

    private void PopulateHeader(EvaluationData data)
    {
        PopulateHeader(titleText, descriptionText, questionCounter, data);
    }

    #endregion

    #region MCQ Generation

    private void PopulateOptions()
    {
        // Any children already under the list are destroyed first, so only the options built from
        // data remain.
        foreach (Transform child in optionsList.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (var option in data.options)
        {
            var newOption = GameObject.Instantiate(MCQoptionPrefab, optionsList.transform);
            // The instance is activated explicitly, so the option shows even if the prefab asset
            // is stored inactive.
            newOption.SetActive(true);
            MCQOption newOptionController = newOption.GetComponent<MCQOption>();
            newOptionController.answerID = option.id;
            MCQoptions.Add(newOptionController);

            // The listener captures this iteration's controller; after each selection change, the
            // submit button is enabled only while at least one option is selected.
            newOption.GetComponent<Button>().onClick.AddListener(() =>
            {
                SetButtonSelectedState(newOptionController);
                
                if (selectedMCQoptions.Count > 0)
                {
                    button.interactable = true;
                }
                else
                {
                    button.interactable = false;
                }
                
            });

            newOptionController.PopulateOptionText(option.text);
        }
    }

    /// <summary>
    /// Example with answerLimit 2: picking A and then B fills the selection, a click on C returns
    /// with no change, and clicking A again deselects it so C can be picked. With answerLimit 1 the
    /// limit check is skipped: picking C adds it and the loop clears the previous pick. Clicking
    /// the option that is already selected does nothing in single mode, so it never drops back to
    /// no selection.
    /// </summary>
    private void SetButtonSelectedState(MCQOption mcqOption)
    {
        if (!mcqOption.IsSelected)
        {
            //Prevent selecting more options than the answer limit in Multi-option mode
            if (!singleChoiceAnswerMode &&
                selectedMCQoptions.Count >= data.answerLimit)
            {
                return;
            }
            
            //Select newly selected option
            selectedMCQoptions.Add(mcqOption);
            mcqOption.IsSelected = true;

            if (singleChoiceAnswerMode)
            {
                foreach (MCQOption option in MCQoptions)
                {
                    if (option != mcqOption && option.IsSelected)
                    {
                        //Reset other still-selected Options
                        option.IsSelected = false;
                        option.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Normal);
                        selectedMCQoptions.Remove(option);
                    }
                }
            }

            mcqOption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Selected);
        }
        //Toggle option deselection for Multi-answer mode Options
        else if (!singleChoiceAnswerMode)
        {
            selectedMCQoptions.Remove(mcqOption);
            mcqOption.IsSelected = false;
            mcqOption.AnimateToMCQoptionUIstate(MCQOption.MCQOptionUIState.Normal);
        }
    }
    
    #endregion
    
    public override void SetData(ActivityData _data)
    {
        data = _data as QuestionnaireMCQData;
    }
}
