/*
 * Each time the conversation reports an answer, sets correctTrigger or incorrectTrigger on the TV
 * cell whose id equals the question id.
 */
using UnityEngine;
using Mibeza.UI;

namespace Mibeza
{
    /// <summary>
    /// Colours a cell to green/red based on the user answer.
    /// </summary>
    
    public class ScoreAnimatePerQuestionController : ConversationAddon
    {
        private Mibeza.UI.TVAnimationMaster tvAnimationMaster;

        [SerializeField] private string correctTrigger;
        [SerializeField] private string incorrectTrigger;

        void Start()
        {
            conversationSequence.onAnswerGiven += UpadateQuestionAnimation;
        }

        void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= UpadateQuestionAnimation;
        }

        void UpadateQuestionAnimation(string userAnswerCategory, string questionId, bool asnweredCorrectly)
        {
            if (tvAnimationMaster == null)
            {
                // Only one TVAnimationMaster is used, whichever FindObjectOfType returns, and it
                // is cached after the first answer.
                tvAnimationMaster = FindObjectOfType<TVAnimationMaster>();
            }

            // The id is the question id alone, so every attempt at the same question re-triggers
            // the same cell; a missing cell is skipped.
            FindAnimator(questionId)?.SetTrigger(asnweredCorrectly ? correctTrigger : incorrectTrigger);
        }

        Animator FindAnimator(string id)
        {
            foreach (TVAnimator animator in tvAnimationMaster.tvAnimators)
            {
                for (int i = 0; i < animator.animationData.Count; i++)
                {
                    if (animator.animationData[i].id == id)
                    {
                        return  animator.animationData[i].animator;
                    }
                }
            }
            return null;
        }
    }

}
