/*
 * Dialog shown to finish a questionnaire. SetData must supply a QuestionnaireCompletionData before
 * Start runs, because Start reads its description and parent at once. Pressing the button hides
 * the dialog. Only after hiding completes does it raise the data's continue event, with the data's
 * id and an empty value.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mibeza.Activities;

namespace Mibeza
{
    public class QuestionnaireCompletionDialogUI : EvaluationDialog
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private Button button;

        [ReadOnly] public QuestionnaireCompletionData data;

        public override void Show(System.Action onComplete = null)
        {
            base.Show(onComplete);
        }

        public override void Hide(System.Action onComplete = null)
        {
            base.Hide(onComplete);
        }

        void Start()
        {
            descriptionText.text = data.description;
            
            Resize(data.parent.GetComponent<RectTransform>(), GetComponent<RectTransform>());
            
            button.onClick.AddListener(() =>
            {
                Hide(() =>
                {
                    data.RaiseContinueEvent(data.id, "");
                });
            });
        }

        public override void SetData(ActivityData _data)
        {
            // The as-cast leaves data null when a different ActivityData type is passed, and Start
            // would then fail.
            data = _data as QuestionnaireCompletionData;
        }
    }
}
