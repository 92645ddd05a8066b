/*
 * Branches the graph on a platform or feature condition and leaves through trueExit or falseExit.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[CreateNodeMenu("Flow/Branch/Branch on App Settings")]

[Node.NodeWidth(320)]
[Node.NodeTint("#2e1940")]
public class AppBranchNode : StepNode
{
    [Output]
    public Empty trueExit;
    [Output]
    public Empty falseExit;

    [SerializeField] private ConditionType condition;

    [SerializeField] private bool editorTestingOverride;
    [SerializeField] private bool editorTestingState = false;

    public enum ConditionType
    {
        IsConnectedToCoachApp,
        IsMobile,
        IsVR,
        IsDesktop,
        IsQuest
    }

    public override void OnEnter()
    {
        var state = false;

        // While this local stays 0, the configured condition is always evaluated and
        // editorTestingState is ignored.
        var editorTestingCheck = 0; // Toggle to 1 for faster manual testing
        if (editorTestingCheck != 0)
        {
            state = editorTestingState;
        }
        else
        {
            // IsConnectedToCoachApp is always false. Mobile means iOS or Android, desktop means
            // Windows or macOS, and VR comes from the feature flag instead of the platform. Any
            // other value keeps false.
            state = condition switch
            {
                ConditionType.IsConnectedToCoachApp => false,
                ConditionType.IsMobile => AppSettings.Platform == AppSettings.Platforms.IOS || AppSettings.Platform == AppSettings.Platforms.ANDROID,
                ConditionType.IsDesktop => AppSettings.Platform == AppSettings.Platforms.WINDOWS || AppSettings.Platform == AppSettings.Platforms.MACOS,
                ConditionType.IsQuest => AppSettings.Platform == AppSettings.Platforms.QUEST,
                ConditionType.IsVR => AppSettings.Features.VR,
                _ => state
            };
        }

        BSLogger.Log($"Switching branch eval condition {condition} result = {state}");
        
        // The exit port is chosen by its field name, so renaming trueExit or falseExit still
        // matches through nameof.
        NodePort port = state ? GetOutputPort(nameof(trueExit)) : GetOutputPort(nameof(falseExit));

        OnExit(port.fieldName);
    }
}
