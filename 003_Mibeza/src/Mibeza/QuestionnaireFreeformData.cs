/*
 * Validates a free-text question. Both title and description must be non-empty; if either is
 * missing, both values are logged and false is returned.
 */
using UnityEngine;

namespace Mibeza
{
    public class QuestionnaireFreeformData : EvaluationData
    {
        public override bool IsValid()
        {
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(description))
            {
                Debug.LogError(
                    $"Questionnaire Freeform validation, one or more fields are not valid:" +
                    $"\ntitle: '{title}'" + 
                    $"\ndescription: '{description}'");
                
                return false;
            }
            return true;
        }
    }
}
