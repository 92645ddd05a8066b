/*
 * Adds up a score from conversation answers. When the conversation asks for a custom exit, it
 * picks an exit port by comparing that score with an ordered threshold list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Uses score to determine which exits code to trigger
    /// </summary>
    public class ExitViaCustomPort : ConversationAddon
    {
        [SerializeField] private List<CategoryValueChanges> categoryValueChanges = new List<CategoryValueChanges>();
        [SerializeField] private List<int> exitTreshold = new List<int>();

        private float score= 0;

        void Start()
        {
            conversationSequence.onAnswerGiven += ReceiveAnswer;
            conversationSequence.onCustomExitPort += DoExit;
        }

        void ReceiveAnswer(string category, string questionId, bool correctlyAnswered)
        {
            // Each answer adds the valueChange of the first entry whose category matches; this
            // class never resets the score.
            score += categoryValueChanges.Find(c => c.category == category).valueChange;
        }

        void DoExit()
        {
            // The first threshold above the score wins: with thresholds [3, 6], a score of 4 gives
            // port categories 1 and a score of 7 gives categories 2.
            for (int i = 0; i < exitTreshold.Count; i++)
            {
                if (score< exitTreshold[i])
                {
                    conversationSequence.nodeOwner.OnExit("categories " + i);
                    return;
                }
            }
            conversationSequence.nodeOwner.OnExit("categories " + exitTreshold.Count);
        }

        private void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= ReceiveAnswer;
            conversationSequence.onCustomExitPort -= DoExit;
        }

    }

}
