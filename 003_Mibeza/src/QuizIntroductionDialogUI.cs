/*
 * Shows a quiz introduction with its title and description and fades the content in after a short
 * delay. Pressing the button hides the dialog and, once hiding completes, raises the continue
 * event with the activity ID and an empty payload.
 */
using System;
using Mibeza;
using Mibeza.Activities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class QuizIntroductionDialogUI : EvaluationDialog
{
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private Button button;
    [SerializeField] private CanvasGroup contentCanvas;
    
    [ReadOnly]
    public QuizIntroductionData data;
    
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
        // Starts hidden so the DOFade below fades it in from zero.
        contentCanvas.alpha = 0;
        
        // Populate info using the accociated data
        titleText.text = data.title;
        descriptionText.text = data.description;
        
        // setup input event handling
        Resize(data.parent.GetComponent<RectTransform>(), GetComponent<RectTransform>());
        // Continue is raised only in Hide's completion callback, after the dialog has closed.
        button.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                data.RaiseContinueEvent(data.id, "");
            });
        });

        // Fades to full opacity over 0.5 s, starting after 0.5 s.
        contentCanvas.DOFade(1.0f, 0.5f).SetDelay(0.5f);
    }

    public override void SetData(ActivityData _data)
    {
        // A non-matching type gives null, and Start then fails on data.title, so SetData must
        // receive QuizIntroductionData before Start runs.
        data = _data as QuizIntroductionData;
    }
}
