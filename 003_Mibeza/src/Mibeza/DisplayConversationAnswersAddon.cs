/*
 * Plays a TV animation for each answer given, named after the question and marked as wrong when
 * the answer was incorrect. It plays the reset animation whenever a conversation starts.
 */
using Mibeza.UI;
using UnityEngine;

namespace Mibeza {
    public class DisplayConversationAnswersAddon : ConversationAddon {
        private TVAnimationMaster tvAnimationMaster;
        private const string RESET_ANIMATION = "reset";

        public void Start() {
            if (tvAnimationMaster == null) {
                tvAnimationMaster = FindObjectOfType<TVAnimationMaster>();
            }
            conversationSequence.onAnswerGiven += DisplayConversationAnswer;
            conversationSequence.onConversationStarted += Reset;
        }

        void Reset() {
            tvAnimationMaster.StartAnimation(RESET_ANIMATION);
        }

        void DisplayConversationAnswer(string category, string questionId, bool asnweredCorrectly) {
            // For question "q1", a correct answer plays "q1" and a wrong one plays "q1_wrong".
            string fullAnimationId = asnweredCorrectly ? questionId : questionId + "_wrong";
            tvAnimationMaster.StartAnimation(fullAnimationId);
            return;
        }

        private void OnDestroy() {
            conversationSequence.onAnswerGiven -= DisplayConversationAnswer;
            conversationSequence.onConversationStarted -= Reset;
        }
    }
}
