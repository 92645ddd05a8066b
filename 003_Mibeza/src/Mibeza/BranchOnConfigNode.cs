/*
 * Flow-graph step that, on entry, reads one ConfigManager value by configKey, applies the chosen
 * condition and leaves through trueExit or falseExit.
 */
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch On Config")]
    public class BranchOnConfigNode : StepNode
    {
        public enum Condition
        {
            Equals,
            NotEquals,
            IsEmpty,
            Boolean
        }

        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        [UnityEngine.Tooltip("Config Manager Key")]
        public string configKey;

        [UnityEngine.Tooltip("Conditional operation to apply to result of config manager key to testValue")]
        public Condition condition;

        [UnityEngine.Tooltip("Value to apply the condition to")]
        public string testValue;

        public override void OnEnter()
        {
            base.OnEnter();

            // Starts false, so a condition outside the four cases takes falseExit.
            bool b = false;
            switch (condition)
            {
                case Condition.Equals:
                    // String == compares by value; if Get returns null, only a null testValue
                    // matches, while an empty testValue does not.
                    b = ConfigManager.Get(configKey) == testValue;
                    break;
                case Condition.NotEquals:
                    b = ConfigManager.Get(configKey) != testValue;
                    break;
                case Condition.IsEmpty:
                    // Treats null and the empty string alike, unlike Equals with an empty
                    // testValue.
                    b = string.IsNullOrEmpty(ConfigManager.Get(configKey));
                    break;
                case Condition.Boolean:
                    // Ignores testValue and relies on ConfigManager's own boolean reading of the
                    // key.
                    b = ConfigManager.GetBool(configKey);
                    break;
                default:
                    break;
            }
        
            NodePort port = b ? this.GetOutputPort("trueExit") : this.GetOutputPort("falseExit");
            OnExit(port.fieldName);
        }
    }
}
