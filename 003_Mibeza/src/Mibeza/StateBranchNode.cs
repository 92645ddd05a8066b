/*
 * Branch node that chooses trueExit or falseExit from session state. In simple mode, SetValues
 * supplies the state at key and the configured value after Mustache substitution, and type chooses
 * the comparison. In expression mode the expression text is parsed as a boolean formula whose
 * variables are state keys. Subclasses override SetValues to change which strings are compared.
 */
using System;
using System.Collections.Generic;
using TELVOZO.LogicExpressionParser;
using Mibeza.Utility;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch on State")]
    [NodeWidth(320)]
    [NodeTint("#2e1940")]
    public class StateBranchNode : StepNode
    {
        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        public enum ComparisonType
        {
            Equals,
            NotEqual,
            IsLesser,
            IsGreater,
            IsNullOrEmpty,
            IsNullOrWhitespace
        }

        /// <summary>
        /// When true, OnEnter uses the expression, and key, type and value are not consulted.
        /// </summary>
        [SerializeField] protected bool useExpression = false;
        [SerializeField] protected string key;
        [SerializeField] protected ComparisonType type;
        [SerializeField] protected string value;
        [SerializeField, TextArea(3,5)] protected string expression;

        protected bool SimpleEvaluation()
        {
            SetValues(out var compareValue, out var valueState);

            switch (type)
            {
                // Equality uses ordinal string comparison, so "1.0" and "1" differ.
                case ComparisonType.Equals:
                    return valueState == compareValue;
                case ComparisonType.NotEqual:
                    return valueState != compareValue;
                case ComparisonType.IsLesser:
                    // The state value is the left operand: a state of 3 with value 5 gives 3 < 5,
                    // which is true. If either side fails to parse as a float, break reaches the
                    // exception below.
                    bool f = float.TryParse(compareValue, out var fBase);
                    bool v = float.TryParse(valueState, out var vBase);
                    if (f && v)
                        return fBase < vBase;

                    break;
                case ComparisonType.IsGreater:
                    bool f1 = float.TryParse(compareValue, out var fBase1);
                    bool v1 = float.TryParse(valueState, out var vBase1);
                    if (f1 && v1)
                        return fBase1 > vBase1;

                    break;
                case ComparisonType.IsNullOrEmpty:
                    // The null and whitespace tests look only at the state value; the configured
                    // value is ignored.
                    return string.IsNullOrEmpty(compareValue);
                case ComparisonType.IsNullOrWhitespace:
                    return string.IsNullOrWhiteSpace(compareValue);
            }

            // Thrown for an unlisted enum value and for IsLesser or IsGreater with non-numeric
            // input.
            throw new Exception("Invalid evaluation");
        }

        protected virtual void SetValues(out string compareValue, out string valueState)
        {
            compareValue = Singleton<ScenarioManager>.Instance.currentSession.GetState(key);
            valueState = Mustache.Replace(value, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
        }

        protected bool EvaluateExpression(string expression)
        {
            // get current states
            Dictionary<string, string> stateDictionary = Singleton<ScenarioManager>.Instance.currentSession.GetStates();

            // Initialize the parser and parse the expression
            Parser parser = new Parser();
            // The expression is parsed again each time the node is entered.
            LogicExpression logicExpression = parser.Parse(expression, null);

            // Go through each state and set its value in the logic expression
            foreach (KeyValuePair<string, string> kvp in stateDictionary)
            {
                // Any value other than "false" counts as true
                bool value = kvp.Value != "false";
                // The comparison is exact and case-sensitive, so "False", "0" or "" all set the
                // variable to true.
                logicExpression[kvp.Key].Set(value);
            }

            // Evaluate the logic expression
            return logicExpression.GetResult();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            bool result = false;
            if (useExpression)
            {
                result = EvaluateExpression(expression);
            }
            else
            {
                result = SimpleEvaluation();
            }
            NodePort exit = result ? GetOutputPort("trueExit") : GetOutputPort("falseExit");
            OnExit(exit.fieldName);
        }
    }
}
