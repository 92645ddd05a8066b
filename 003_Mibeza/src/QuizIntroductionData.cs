/*
 * Validates a quiz introduction item, failing with an error log of both values when its
 * description or title is null or empty.
 */
using System;
using UnityEngine;
using Mibeza;

public class QuizIntroductionData : EvaluationData
{
    public override bool IsValid()
    {
        if (String.IsNullOrEmpty(description) ||
            String.IsNullOrEmpty(title))
        {
            Debug.LogError(
                "Quiz Intro validation, one or more fields are not valid:\n" +
                $"description: '{description}'\n" +
                $"title: '{title}'");
            
            return false;
        }

        return true;
    }
}
