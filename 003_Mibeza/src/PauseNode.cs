/*
 * Pauses the flow by creating a PauseSequence with the configured duration, 2 seconds by default;
 * the node takes no exit on entry.
 */
using System.Collections;
using Mibeza.Utility;
using UnityEngine;
using XNode;
using Mibeza;


[CreateNodeMenu("Flow/Pause"), NodeWidth(280)]
public class PauseNode : StepNode
{
    [SerializeField] private float duration = 2f;

    private IEnumerator ExitAfterPauseCR()
    {
        yield return YieldUtil.WaitForSecondsPausable(duration);
        
        OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        
        var seq = InstantiateSequence<PauseSequence>();
        seq.duration = duration;
    }
}
