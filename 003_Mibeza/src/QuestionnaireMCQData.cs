/*
 * Holds a multiple-choice questionnaire item with its options and an answer limit; the dialog
 * treats a limit of 1 as single choice and any other limit as the maximum number of picks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mibeza;

public class QuestionnaireMCQData : EvaluationData
{
    public List<EvaluationOption> options = new List<EvaluationOption>();
    public int answerLimit;
    
    public override bool IsValid()
    {
        // Needs a title, a description, at least one option and a non-zero limit.
        if (String.IsNullOrEmpty(title) ||
            String.IsNullOrEmpty(description) ||
            options.Count == 0 ||
            answerLimit == 0)
        {
            Debug.LogError(
                "Questionnaire MCQ validation, one or more fields are not valid:\n" +
                $"title: '{title}'\n" +
                $"description: '{description}'\n" +
                $"options.Count: '{options.Count}'\n" +
                $"answerLimit: '{answerLimit}'\n");
            
            return false;
        }
        return true;
    }
}
