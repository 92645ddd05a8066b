/*
 * Validates a completion step. Only a non-empty description is required, and a failed check logs
 * the description before returning false.
 */
using UnityEngine;

namespace Mibeza
{
    public class QuestionnaireCompletionData : EvaluationData
    {
        public override bool IsValid()
        {
            if (string.IsNullOrEmpty(description))
            {
                Debug.LogError(
                    $"Questionnaire Completion validation, one or more fields are not valid:" +
                    $"\ndescription: '{description}'");
                
                return false;
            }
            return true;
        }
    }
}
