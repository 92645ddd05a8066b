/*
 * Tallies conversation answers by category and counts correct answers, writing the totals into the
 * current ScenarioManager session state after every answer. Category scores are written again and
 * the session is saved to local storage when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza {
    public class CountConversationAnswersAddon : ConversationAddon {
        [SerializeField] private List<CategoryData> categories;
        [Header("Set via code"), ReadOnly] public List<string> questionIDs = new List<string>();
        public bool firstAnswerOnly;
        public bool countCorrect;
        [ReadOnly] public int correctScore;

        [Serializable]
        private class CategoryData {
            public string category;
            public string categoryStateKey;
            public int score;
        }

        public void Start() {
            conversationSequence.onAnswerGiven += ReceiveConversationAnswer;
            conversationSequence.onConversationStarted += Reset;
        }

        /// <summary>
        /// Runs on each conversation start. It zeroes category scores only, so correctScore and
        /// questionIDs carry over between conversations.
        /// </summary>
        void Reset() {
            foreach (var categoryData in categories) {
                categoryData.score = 0;
            }
        }

        void ReceiveConversationAnswer(string category, string questionId, bool answeredCorrectly) {
            // With firstAnswerOnly set, a repeated questionId is ignored completely, so it adds
            // neither a correct count nor a category score. Otherwise every id is appended,
            // repeats included.
            if (firstAnswerOnly && questionIDs.Any(s => s == questionId)) return;
            else questionIDs.Add(questionId);
            if (countCorrect && answeredCorrectly) correctScore++;
            CategoryData categoryData = categories.Find(x => x.category == category);
            // An answer whose category is not in the list changes only correctScore.
            if (categoryData != null) {
                categoryData.score++;
            }
            Singleton<ScenarioManager>.Instance.currentSession.SetState("correctScore", correctScore.ToString());
            foreach (var data in categories) {
                Singleton<ScenarioManager>.Instance.currentSession.SetState(data.categoryStateKey, data.score.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes first, then writes each category score under its state key and saves the
        /// session.
        /// </summary>
        private void OnDestroy() {
            conversationSequence.onAnswerGiven -= ReceiveConversationAnswer;
            conversationSequence.onConversationStarted -= Reset;
            foreach (var data in categories) {
                Singleton<ScenarioManager>.Instance.currentSession.SetState(data.categoryStateKey, data.score.ToString());
            }
            Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
        }
    }
}
