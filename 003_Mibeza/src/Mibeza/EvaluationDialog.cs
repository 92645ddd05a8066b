/*
 * Base dialog for evaluation screens. It fills a header from EvaluationData and tweens its
 * container height to take up a child's size change. SetData is an empty virtual hook that
 * EvaluationHandler calls before Show, so subclasses can take in the activity data.
 */
using Mibeza.Activities;
using Mibeza.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Ease = DG.Tweening.Ease;

namespace Mibeza
{
    public class EvaluationDialog : DialogUI
    {
        public void PopulateHeader(TMP_Text titleText, TMP_Text descriptionText, TMP_Text questionCounter, EvaluationData data)
        {
            titleText.text = data.title;

            // A null description does not equal string.Empty, so it still takes this branch and
            // the text is set to null while shown.
            if (data.description != string.Empty)
            {
                descriptionText.gameObject.SetActive(true);
                descriptionText.text = data.description;
            }
            else
                descriptionText.gameObject.SetActive(false);

            questionCounter.text = $"{data.currentQuestionNumber} / {data.questionsTotal}";
        }

        public void Resize(RectTransform parentRect, RectTransform currentRect)
        {
            // Forces a layout pass so the sizeDelta values read below reflect this frame's
            // content.
            Canvas.ForceUpdateCanvases();
            // Both branches give the parent height plus the child's signed height: parent 400 with
            // child 120 gives 520, and parent 400 with child -50 gives 350.
            var sizeDelta = parentRect.sizeDelta.y;

            //resize the container rect
            if (currentRect.sizeDelta.y > 0)
                sizeDelta += Mathf.Abs(currentRect.sizeDelta.y);
            else
                sizeDelta -= Mathf.Abs(currentRect.sizeDelta.y);

            // Width is kept and only the height tweens, over 0.2 seconds.
            parentRect.DOSizeDelta(new Vector2(parentRect.sizeDelta.x, sizeDelta), 0.2f).SetEase(Ease.OutQuad);
        }

        public virtual void SetData(ActivityData _data)
        {
            
        }
    }
}
