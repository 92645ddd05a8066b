/*
 * Counts down a value read from state. The node leaves through isNotZero while the count stays
 * above zero, and through exit once it reaches zero.
 */
using System;
using Mibeza;
using Mibeza.Content;
using UnityEngine;
using XNode;
using Object = UnityEngine.Object;

[Node.NodeTint("#436953"), Node.CreateNodeMenu("Flow/Countdown")]
public class CountdownNode : StepNode
{
    [Output]
    public int isNotZero;
    [NonSerialized]
    bool firstRun = true;
    [SerializeField]
    string count;
    [ReadOnly]
    public int currentCount;

    public override void OnEnter()
    {
        // The start value is loaded only on the first entry. For example, a start of 3 gives
        // isNotZero, isNotZero, then exit, and resetting firstRun lets the next run reload it.
        if (firstRun)
        {
            currentCount = StateManagement.GetStateInt(count);
            firstRun = false;
        }

        base.OnEnter();
            
        currentCount--;

        if (currentCount <= 0 )
        {
            firstRun = true;
            OnExit("exit");
        }
        else OnExit("isNotZero");
    }

}
