/*
 * Branches on the app's current language by exiting at once through the output port named after
 * the language code.
 */
using System;
using Mibeza;
using UnityEngine;
using XNode;

[CreateNodeMenu("Flow/Branch/Branch on Language Code"), NodeTint("#2e1940"), NodeWidth(320)]
public class LanguageCodeBranchNode : StepNode
{
    [Output]
    [Space(20)] public Empty en;
    [Output]
    public Empty enUS;
    [Output]
    public Empty fr;

    public override void OnEnter()
    {
        base.OnEnter();

        // Complete the node immediately since we don't need to wait for anything
        OnExit();
    }
    
    /// <summary>
    /// The requested port is ignored. The current code, stripped of hyphens, becomes the port name;
    /// for example, en-US becomes enUS, so each supported code needs an output field such as en,
    /// enUS or fr.
    /// </summary>
    public override void OnExit(string preferredExitPort = "exit")
    {
        preferredExitPort = AppSettings.CurrentLanguageCode;
        BSLogger.Log($"Language Code Branch Node exited via: {preferredExitPort} port.");
        preferredExitPort = preferredExitPort.Replace("-", "");
        base.OnExit(preferredExitPort);
    }
}
