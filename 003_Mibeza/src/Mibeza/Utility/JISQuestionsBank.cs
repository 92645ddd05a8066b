/*
 * A ScriptableObject that holds interview questions, each with hints, guidance and a type.
 * Questions are found by questionID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "JIS_Questions", menuName = "Mibeza/JIS Questions")]
    public class JISQuestionsBank : ScriptableObject
    {

        [System.Serializable]
        public class JISQuestion
        {
            public string questionID;
            public string interviewQuestion;
            /// <summary>
            /// TextArea gives hints and guidance an editor box from 2 to 10 lines tall.
            /// </summary>
            [TextArea(2, 10)]
            public string hints;
            [TextArea(2, 10)]
            public string guidance;
            public JISQuestionType type;
        }

        public enum JISQuestionType { CAR, Generic, STAR }

        public List<JISQuestion> questions; 

        /// <summary>
        /// Linear search that returns the first question with a matching ID, or null when none
        /// matches.
        /// </summary>
        public JISQuestion GetQuestion(string questionID)
        {
            foreach (JISQuestion question in questions)
            {
                if (question.questionID == questionID)
                    return question;
            }
            return null;
        }

    }
}
