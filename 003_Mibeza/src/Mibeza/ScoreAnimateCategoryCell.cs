/*
 * Marks the TV cell for the question and the category the user answered. Each time an answer
 * arrives, it sets correctTrigger or incorrectTrigger on that cell's animator.
 */
using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Animates all the cells to the category that the user selected at the end of the conversation.
    /// This version matches the columnID to the userAnswer ignoring the start.
    /// </summary>

    public class ScoreAnimateCategoryCell : ConversationAddon
    {
        private Mibeza.UI.TVAnimationMaster[] tvAnimationMasters;

        [SerializeField] private string correctTrigger;
        [SerializeField] private string incorrectTrigger;

        void Start()
        {
            conversationSequence.onAnswerGiven += UpdateQuestionAnimation;
        }

        void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= UpdateQuestionAnimation;
        }

        void UpdateQuestionAnimation(string userAnswerCategory,string questionId, bool answeredCorrectly)
        {
            // Masters are collected on the first answer and kept, so masters added to the scene
            // later are not searched.
            if (tvAnimationMasters == null)
            {
                tvAnimationMasters = FindObjectsOfType<TVAnimationMaster>();
            }

            // The cell id joins the question and the chosen category; for example, question Q3
            // answered with B looks up Q3/B. With no matching cell, no trigger is set.
            string thisID = questionId + "/" + userAnswerCategory;
            Animator animator = FindAnimator(thisID);
            animator?.SetTrigger(answeredCorrectly ? correctTrigger : incorrectTrigger);
        }

        Animator FindAnimator(string id)
        {
            // Returns the first match across all masters in array order, or null.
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
