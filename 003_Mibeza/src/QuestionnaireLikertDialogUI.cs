using System;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Activities;

/// <summary>
/// Rating-scale dialog; the chosen button's position in the list becomes the answer.
/// </summary>
public class QuestionnaireLikertDialogUI : EvaluationDialog
{
    [SerializeField] List<Button> likertButtonsList = new List<Button>();
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text questionCounter;
    [SerializeField] private RectTransform optionsFill; // transform of the progress bar
    [SerializeField] private Button button;
    
    private int valueToSend;
    
    private const string SELECTED_TRIGGER = "Selected";
    private const string NORMAL_TRIGGER = "Normal";

    [ReadOnly] public QuestionnaireLikertData data;
    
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
        // Submission stays disabled until a rating is picked.
        button.interactable = false;
        //set the data
        PopulateHeader(data);
        
        //Update Buttons and SetUp Listeners
        SetUpRatingButtons();
        //calculate the correct scale of the dialog based on the parent
        Resize(data.parent.GetComponent<RectTransform>(), this.GetComponent<RectTransform>());
        
        button.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                // Button listeners are cleared only once the hide has finished, so ratings can
                // still change during the hide animation.
                RemoveLikertButtonsListeners();
                data.RaiseContinueEvent(data.id, valueToSend);
            });
        });
    }

    private void RemoveLikertButtonsListeners()
    {
        foreach (var button in likertButtonsList)
        {
            button.onClick.RemoveAllListeners();
        }
    }

    #endregion


    #region Rating buttons

    private void SetUpRatingButtons()
    {
        // The fill bar starts at zero width so no rating appears chosen.
        optionsFill.sizeDelta = new Vector2(0, optionsFill.sizeDelta.y); 

        for (int i = 0; i < likertButtonsList.Count; i++)
        {
            // Declaring local var for anonymous method closure, otherwise the index references will be aimed at i++ which won't work in this instance.
            var index = i;
            
            //Assign On Click Functionality to Buttons
            likertButtonsList[i].onClick.AddListener(delegate
            {
                OnLikertButtonPressed(index);
            });
        }
    }

    private void OnLikertButtonPressed(int index)
    {
        //toggle selected state appropriately
        for (int i = 0; i < likertButtonsList.Count; i++)
        {
            Animator buttonAnimator = likertButtonsList[i].GetComponent<Animator>();
            
            if (buttonAnimator != null)
            {
                if (i == index)
                {
                    buttonAnimator.SetTrigger(SELECTED_TRIGGER);
                }
                else
                {
                    buttonAnimator.SetTrigger(NORMAL_TRIGGER);
                }
            }
        }

        AnimateOptionsFill(index);


        //Update our likert value to be sent
        valueToSend = index + 1;
        
        //allow submission
        button.interactable = true;
    }
    
    private void AnimateOptionsFill(int clickedIndex)
    {
        // The fill bar is stretched to the chosen button's anchored x position, so the bar's
        // layout must line up with the button positions.
        float width = likertButtonsList[clickedIndex].GetComponent<RectTransform>().anchoredPosition.x;

        //turns its rendering on as the Orange fill bar starts off disabled
        optionsFill.GetComponent<Image>().enabled = true;

        optionsFill.DOSizeDelta(new Vector2(width, optionsFill.sizeDelta.y), 0.1f).SetEase(Ease.OutSine);
    }
    

    #endregion
    
    #region Data related

    private void PopulateHeader(EvaluationData data)
    {
        PopulateHeader(titleText, descriptionText, questionCounter, data);
    }

    #endregion

    public override void SetData(ActivityData _data)
    {
        data = _data as QuestionnaireLikertData;
    }
}
