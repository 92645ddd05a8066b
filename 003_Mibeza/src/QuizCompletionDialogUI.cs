/*
 * Shows the final quiz score, judged against data.passPercentage, and sends that score on when the
 * button is pressed. Start rounds the score from EvaluationResults, then picks the colour,
 * message, button label and, on a pass, a UI sound. The click hides the dialog and raises the
 * continue event with the rounded score.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Activities;

public class QuizCompletionDialogUI : EvaluationDialog
{
    [SerializeField] private TMP_Text finalScoreText;
    [SerializeField] private TMP_Text finalMessageText;
    [SerializeField] private Button button;
    public Color passColor;
    public Color failColor;
    [ReadOnly] public QuizCompletionData data;

    private void Start()
    {
        float score = EvaluationResults.CalculateResults();

        // We do this so the displayed score is always same as criteria check eyeballing
        score = (float)Math.Round(score, 1);

        finalScoreText.text = score.ToString() + "%";
        var buttonText = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        // The threshold is inclusive: with a pass mark of 80, a raw 79.96 rounds to 80 and passes.
        if (score >= data.passPercentage)
        {
            Mibeza.Audio.AudioController.Instance.PlayUI(Mibeza.Audio.UISounds.AchievementMinor);
            finalScoreText.color = passColor;
            finalMessageText.text = data.passedMessage;
            buttonText.text = Localisation.GetText("dialog/quiz/completion/finishButton");
        }
        else
        {
            finalScoreText.color = failColor;
            finalMessageText.text = data.failedMessage;
            buttonText.text = Localisation.GetText("dialog/quiz/completion/retryButton"); 
        }
    
        Resize(data.parent.GetComponent<RectTransform>(), this.GetComponent<RectTransform>());

        button.onClick.AddListener( () =>
        {
            Hide(() =>
            {
                data.RaiseContinueEvent(data.id, score);
            });
        });
    }

    public override void SetData(ActivityData _data)
    {
        data = _data as QuizCompletionData;
    }


}
