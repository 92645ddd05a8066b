/*
 * Sends flow through numbered output ports one at a time, one port per pass, and then through
 * loopDone. CreatePorts rebuilds the ports named 0 up to loopLength minus one. On a first entry
 * the index starts at 0, and OnExit picks the port from the index and then advances it.
 */
using System;
using Mibeza;
using UnityEngine;
using XNode;

[Node.NodeTint("#436953"), Node.CreateNodeMenu("Flow/Foreach")]
public class ForeachNode : StepNode
{
    [NonSerialized]
    bool firstRun = true;
    [SerializeField]
    int loopLength;
    [Output]
    public int loopDone;
    int currentIndex;
    
    public override void OnEnter()
    {
        if (firstRun)
        {
            currentIndex = 0;
        }

        base.OnEnter();
        
        OnExit("exit");
    }

    public override void OnExit(string preferredExitPort = "exit")
    {
        // The caller's port is ignored. With loopLength 2, passes leave by 0, then 1, then
        // loopDone, and loopDone sets firstRun so the next entry restarts at 0.
        if (currentIndex == loopLength)
        {
            preferredExitPort = "loopDone";
            firstRun = true;
        }
        else
        {
            preferredExitPort = currentIndex.ToString();
            firstRun = false;
        }
        
        currentIndex++;
        
        base.OnExit(preferredExitPort);
    }

    public void CreatePorts()
    {
        ClearDynamicPorts();
        for (int x = 0; x < loopLength; x++)
        {
            AddDynamicOutput(typeof(Empty), Node.ConnectionType.Multiple, Node.TypeConstraint.None, x.ToString());
        }
    }
}
