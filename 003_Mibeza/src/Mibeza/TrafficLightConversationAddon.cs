/*
 * Each time the conversation reports an answer, pulses the TV cell whose id equals the answer
 * category.
 */
using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Pulses the TV animator of the category the user answered with.
    /// </summary>

    public class TrafficLightConversationAddon : ConversationAddon
    {
        private Animator animator;

        public void Start()
        {
            conversationSequence.onAnswerGiven += ReceiveConversationAnswer;
        }

        private void ReceiveConversationAnswer(string category, string questionId, bool answeredCorrectly)
        {
            // The field holds only the most recent lookup; each answer searches again.
            animator = FindAnimator(category);

            if (animator==null)
            {
                return; 
            }

            animator.SetTrigger("pulse");
        }

        private void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= ReceiveConversationAnswer;
        }

        Animator FindAnimator(string id)
        {
            // Masters are fetched on every call rather than cached, so masters added later are
            // found; the first matching entry wins.
            Mibeza.UI.TVAnimationMaster[] tvAnimationMasters = FindObjectsOfType<TVAnimationMaster>();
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
