using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// When the user answers correctly, the other category responses get marked in blue as "non user choice".
    /// This does not mark a "wrong answer" red, as they may select different correct categories in the next question.
    /// </summary>

    public class ScoreAnimateOtherAnswersOnCorrect : ConversationAddon
    {
        private Mibeza.UI.TVAnimationMaster[] tvAnimationMasters;
        [SerializeField] private string otherAnswerTrigger;

        [SerializeField] private string[] answerCategories;

        void Start()
        {
            conversationSequence.onAnswerGiven += UpdateOtherAnswers;
        }

        void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= UpdateOtherAnswers;
        }

        void UpdateOtherAnswers(string userAnswerCategory, string questionId, bool answeredCorrectly)
        {
            if (tvAnimationMasters == null)
            {
                tvAnimationMasters = FindObjectsOfType<TVAnimationMaster>();
            }

            // Nothing is marked on a wrong answer.
            if (answeredCorrectly)
            {
                // Each configured category other than the chosen one gets the other-answer trigger
                // in this question's row.
                foreach (string category in answerCategories)
                {
                    //Skip the one that was selected
                    if (userAnswerCategory != category)
                    {
                        string thisID = questionId + "/" + category;
                        Animator animator = FindAnimator(thisID);
                        animator?.SetTrigger(otherAnswerTrigger);
                    }
                }
            }
        }

        Animator FindAnimator(string id)
        {
            foreach (TVAnimationMaster tvAnimationMaster in tvAnimationMasters)
            {
                foreach (TVAnimator animator in tvAnimationMaster.tvAnimators)
                {
                    for (int i = 0; i < animator.animationData.Count; i++)
                    {
                        if (animator.animationData[i].id == id)
                        {
                            return animator.animationData[i].animator;
                        }
                    }
                }
            }
            return null;
        }
    }

}
