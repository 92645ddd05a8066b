/*
 * Holds the fields of one evaluation step and lets a dialog report completion: RaiseContinueEvent
 * passes an id and value to every OnContinue subscriber, and IsValid accepts any instance.
 */
using UnityEngine;
using Mibeza.Activities;

namespace Mibeza
{
    public class EvaluationData : ActivityData
    {
        public delegate void ContinueEventHandler(string id, object value);
        public event ContinueEventHandler OnContinue;
        public string id;
        public GameObject parent;
        public string title;
        public string description;
        public int questionsTotal;
        public int currentQuestionNumber;

        public void RaiseContinueEvent(string id, object value)
        {
            // With no subscriber, the null-conditional call does nothing.
            OnContinue?.Invoke(id, value);
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}
