using Mibeza;
using XNode;
using Mibeza.Utility;

/// <summary>
/// Consumes the license session token each time it is reached.
/// </summary>
[Node.CreateNodeMenu("Flow/Consume Token")]
public class ConsumeTokenNode : StepNode
{
    public override void OnEnter()
    {
        base.OnEnter();
        BSLogger.Log("Current Session Complete - Token consumed", BSLogger.LogClassification.Step);
        // When we reach the end, we consume the token
        Singleton<LicenseManager>.Instance.ConsumeSessionToken();
        OnExit("exit");
    }
}
