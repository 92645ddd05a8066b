/*
 * Colours a TV cell for each answer, by default using a separate cell for each attempt at a
 * question. It counts consecutive answers to the same question and looks up the cell id
 * questionId/attempt, or just questionId when useAttempts is off.
 */
using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Colours a cell to green/red based on the user answer.
    /// </summary>

    public class ScoreAnimateTableCell : ConversationAddon
    {
        private Mibeza.UI.TVAnimationMaster tvAnimationMaster;

        [SerializeField] private string correctTrigger;
        [SerializeField] private string incorrectTrigger;

        [SerializeField] private bool useAttempts= true;

        /// <summary>
        /// Last question seen and how many answers in a row it has received; this counting runs
        /// whatever useAttempts is set to.
        /// </summary>
        private string currentQuesitonID;
        private int userAttemptCount;

        void Start()
        {
            conversationSequence.onAnswerGiven += UpdateQuestionAnimation;
        }

        void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= UpdateQuestionAnimation;
        }

        void UpdateQuestionAnimation(string userAnswerCategory, string questionId, bool answeredCorrectly)
        {
            // Example: answers to Q1, Q1, Q2, Q1 give ids Q1/1, Q1/2, Q2/1, Q1/1, because moving
            // to another question resets the count.
            if(currentQuesitonID== questionId)
            {
                userAttemptCount++;
            }
            else
            {
                currentQuesitonID = questionId;
                userAttemptCount = 1;
            }
            if (tvAnimationMaster==null)
            {
                tvAnimationMaster = FindObjectOfType<TVAnimationMaster>();
            }

            if (useAttempts)
            {
                // With more attempts than cells, FindAnimator returns null and the trigger is
                // skipped.
                FindAnimator(questionId + "/" + userAttemptCount.ToString())?.SetTrigger(answeredCorrectly ? correctTrigger : incorrectTrigger);
            }
            else
            {
                FindAnimator(questionId)?.SetTrigger(answeredCorrectly ? correctTrigger : incorrectTrigger);
            }
        }

        Animator FindAnimator(string id)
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
            return null;
        }
    }

}
