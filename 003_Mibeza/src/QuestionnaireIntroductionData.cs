/*
 * Validates a questionnaire introduction item: IsValid fails and logs both values when the title
 * or description is null or empty, and succeeds otherwise.
 */
using System;
using UnityEngine;
using Mibeza;

public class QuestionnaireIntroductionData : EvaluationData
{
    public override bool IsValid()
    {
        if (String.IsNullOrEmpty(title) ||
            String.IsNullOrEmpty(description))
        {
            Debug.LogError(
                "Questionnaire intro validation, one or more fields are not valid:\n" +
                $"description: '{description}'\n" +
                $"title: '{title}'");
            
            return false;
        }
        return true;
    }
}
