/*
 * Holds a multiple-choice question's pass percentage, answer-reveal flag and options, and rejects
 * it when the title is empty or there are no options.
 */
using System.Collections.Generic;
using Mibeza;
using UnityEngine;

public class QuizMCQData : EvaluationData
{
    public int passPercentage;
    public bool showAnswers = false;
    public List<EvaluationOption> options = new List<EvaluationOption>();

    public override bool IsValid()
    {
        if (string.IsNullOrEmpty(title) || options.Count == 0)
        {
            Debug.LogError("Quiz MCQ validation, one or more fields are not valid:\n" +
                       $"options.Count: '{options.Count}'\n" +
                       $"title: '{title}'");
            return false;
        }
        return true;
    }
}
