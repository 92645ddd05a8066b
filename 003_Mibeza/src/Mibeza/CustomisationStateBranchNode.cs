/*
 * Variant of StateBranchNode that takes its left-hand value from the current customisation instead
 * of session state. The inherited comparison then runs unchanged on these two strings.
 */
using Mibeza.Utility;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch on Customisation State")]
    [NodeWidth(320)]
    [NodeTint("#2e1940")]
    public class CustomisationStateBranchNode : StateBranchNode
    {
        protected override void SetValues(out string compareValue, out string valueState)
        {
            compareValue = CustomisationsStorage.GetCurrentCustomisationValue<string>(key);
            valueState = Mustache.Replace(value, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
        }
    }
}
