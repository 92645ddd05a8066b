/*
 * Validates a questionnaire Likert item, rejecting it with an error log of both values when its
 * title or description is null or empty; no other field is checked.
 */
using System;
using UnityEngine;
using Mibeza;

public class QuestionnaireLikertData : EvaluationData
{
    public override bool IsValid()
    {
        if (String.IsNullOrEmpty(title) ||
            String.IsNullOrEmpty(description))
        {
            Debug.LogError(
                "Questionnaire Likert validation, one or more fields are not valid:\n" +
                $"description: '{description}'\n" +
                $"title: '{title}'");
            
            return false;
        }

        return true;
    }
}
