/*
 * Entering this node always throws after the base enter logic, so it never takes an exit; the
 * branches list only holds editor data.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using XNode;

[CreateNodeMenu("Flow/Branch/Branch on Manifest"), NodeTint("#2e1940"), NodeWidth(320)]
public class ManifestBranchNode : StepNode
{
    public List<ScenarioManifest> branches;

    public ManifestBranchNode() 
    {
        branches = new ();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        throw new Exception("This has been deprecitated");
    }
}
