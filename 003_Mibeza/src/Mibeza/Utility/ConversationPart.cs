/*
 * Describes one question in a conversation: the sections to play before and after it, its answers,
 * and the user's picks. Helper methods find the highest-scoring answer, preferring the user's own
 * answer on a tie, or the first answer of a given category.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace Mibeza.Utility
{
    /// <summary>
    /// A dialog part is used as one part of a conversation.
    /// </summary>
    [System.Serializable]
    public class ConversationPart
    {
        [UnityEngine.Tooltip("Question ID.")] 
        public string ID;

        [UnityEngine.Tooltip("Section ID to play before the question popup.")]
        public string beforePlay;
        
        [UnityEngine.Tooltip("Will default to right, if not left")]
        public MenuSide menuSide;
        
        /// <summary>
        /// Default is 0 while Left and Right are 2 and 3, so the stored values skip 1.
        /// </summary>
        public enum MenuSide { Default, Left = 2, Right = 3 }

        public ConversationAnswer[] answers;
        
        [FormerlySerializedAs("genericResponseSectionID")]
        [UnityEngine.Tooltip("Section ID to play after the question.")] 
        public string afterPlay;

        /// <summary>
        /// Filled at runtime and not saved with the asset. It is null until something assigns it.
        /// </summary>
        [System.NonSerialized]
        public List<int> userChoices;

        /// <summary>
        /// Finds the first index that holds the top score. If answerIndex is given and that answer
        /// also has the top score, it is returned instead. For example, scores [1, 3, 3] give 1, or
        /// 2 when answerIndex is 2. An empty answers array gives -1.
        /// </summary>
        public int GetBestAnswerIndex(int answerIndex = -1)
        {
            int maxScore = int.MinValue;
            int maxIndex = -1;
            for (int i = 0; i < answers.Length; i++)
            {
                if (answers[i].score > maxScore)
                {
                    maxScore = answers[i].score;
                    maxIndex = i;
                }
            }
            
            if (answerIndex >= 0 && answers[answerIndex].score == maxScore) maxIndex = answerIndex;
            return maxIndex;
        }
        
        /// <summary>
        /// Returns the first answer with the given category, or -1 when no answer has it.
        /// </summary>
        public int GetAnswerIndexByCategory(string category)
        {
            for (int i = 0; i < answers.Length; i++)
            {
                if (answers[i].category == category) return i;
            }

            return -1;
        }
        
    }
}
