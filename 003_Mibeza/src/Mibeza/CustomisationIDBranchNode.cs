/*
 * Flow-graph node that compares Content.ContentTracker.selectedCustomisationID with a configured
 * string when it is entered, then leaves through trueExit or falseExit. Equals tests for exact
 * string equality. IsNullOrEmpty ignores the configured value and only checks whether any ID is
 * selected.
 */
using System;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch on Customisation ID")]
    [NodeTint("#2e1940")]
    [NodeWidth(320)]
    public class CustomisationIDBranchNode : StepNode
    {
        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        public enum ComparisonType
        {
            Equals,
            IsNullOrEmpty
        }

        [SerializeField] protected ComparisonType type;
        [SerializeField] protected string value;

        protected bool SimpleEvaluation()
        {
            switch (type)
            {
                case ComparisonType.Equals:
                    return value == Content.ContentTracker.selectedCustomisationID;
                case ComparisonType.IsNullOrEmpty:
                    return string.IsNullOrEmpty(Content.ContentTracker.selectedCustomisationID);
            }

            // Reached only when type holds a value that matches neither case.
            throw new Exception("Invalid evaluation");
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The chosen port's fieldName is passed to OnExit, so the port names must match the
            // trueExit and falseExit fields.
            NodePort exit = SimpleEvaluation() ? GetOutputPort("trueExit") : GetOutputPort("falseExit");
            OnExit(exit.fieldName);
        }
    }
}
