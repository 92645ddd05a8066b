/*
 * Holds the quiz completion settings: a pass mark as a percentage and the messages shown on
 * passing and failing.
 */
using System;
using UnityEngine;
using Mibeza;

public class QuizCompletionData : EvaluationData
{
    public int passPercentage;
    public string failedMessage;
    public string passedMessage;
    
    public override bool IsValid()
    {
        if (String.IsNullOrEmpty(failedMessage) ||
            String.IsNullOrEmpty(passedMessage) ||
            passPercentage < 0 || passPercentage > 100)
        {
            Debug.LogError(
                "Quiz Completion validation, one or more fields are not valid:\n" +
                $"failedMessage: '{failedMessage}'\n" +
                $"passedMessage: '{passedMessage}'\n" +
                $"passPercentage: '{passPercentage}' (Must be between 0-100)");
            
            return false;
        }
        return true;
    }
}
