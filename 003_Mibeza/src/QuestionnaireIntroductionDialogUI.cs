using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Activities;

/// <summary>
/// Introduction screen for a questionnaire; its button continues with an empty answer string.
/// </summary>
public class QuestionnaireIntroductionDialogUI : EvaluationDialog
{
    #region INSPECTOR
    
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private Button button;
    [SerializeField] private CanvasGroup contentCanvas;
    [ReadOnly] public QuestionnaireIntroductionData data;

    #endregion
    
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
    
    /// <summary>
    /// The content starts transparent and fades in after a half-second delay, because the data
    /// arrives after the show animation.
    /// </summary>
    private void Start()
    {
        //We have to do this as the SetData method is called after the animation
        //As such the fade does not display otherwise. 
        contentCanvas.alpha = 0;
        
        //set the data
        titleText.text = data.title;
        descriptionText.text = data.description;
        
        //calculate the correct scale of the dialog based on the parent
        Resize(data.parent.GetComponent<RectTransform>(), this.GetComponent<RectTransform>());
        
        button.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                // No answer is collected here, so an empty string is sent as the value.
                data.RaiseContinueEvent(data.id, "");
            });
        });
        
        contentCanvas.DOFade(1, 0.5f).SetDelay(0.5f);
    }

    public override void SetData(ActivityData _data)
    {
        data = _data as QuestionnaireIntroductionData;
    }
}
