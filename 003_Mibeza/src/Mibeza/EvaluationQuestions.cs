/*
 * Serializable shapes for evaluation content: a customisation holds a title, a description and
 * questions, and each question holds options that carry points. EvaluationCustomisationResponse
 * wraps a customisation under msg. QuestionnaireData and QuizData carry question lists, and
 * QuizData adds the quiz pass settings.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Mibeza
{
    [System.Serializable]
    public class EvaluationOption
    {
        public string id;
        public string slug;
        public string text;
        public int points;
    }

    [System.Serializable]
    public class EvaluationQuestion
    {
        public string type;
        public string id;
        public string slug;
        /// <summary>
        /// Nullable, so a missing limit stays distinct from zero.
        /// </summary>
        public int? answerLimit;
        public string text;
        public bool required;
        public List<EvaluationOption> options;
    }

    [System.Serializable]
    public class EvaluationCustomisation
    {
        public string title;
        public string description;
        public List<EvaluationQuestion> questions;
        public int? passPercentage; // For Quiz
        public bool showAnswers; // For Quiz
    }

    public class EvaluationCustomisationResponse
    {
        public EvaluationCustomisation msg { get; set; }
    }

    [System.Serializable]
    public class QuestionnaireData
    {
        public List<EvaluationQuestion> questions;
    }

    [System.Serializable]
    public class QuizData : QuestionnaireData
    {
        /// <summary>
        /// Not nullable, unlike EvaluationCustomisation.passPercentage, so a missing value reads as
        /// 0.
        /// </summary>
        public int passPercentage;
        public bool showAnswers;
    }
}
