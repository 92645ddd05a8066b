using System;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;
using Mibeza;

/// <summary>
/// Ends a graph by popping the sequencer stack and playing nextGraph, or nothing when it is unset.
/// </summary>
[Node.NodeTint("#658DA6"), Node.CreateNodeMenu("Flow/End")]
public class EndNode : Node
{
	[Input]
	public Empty enter;

	public BSNodeGraph nextGraph;

	/// <summary>
	/// The old field name keeps graphs saved before the rename loading.
	/// </summary>
	[FormerlySerializedAs("onboardingModuleEnd")] public bool lastNodeInModule;

    // set true to fade out when exiting this node
    [SerializeField]
    bool fadeOut = false;

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public virtual async void OnEnter() {
		// skip the small experience
		if (lastNodeInModule)
        {
            var scenarioManager = Singleton<ScenarioManager>.Instance;
            // In pre-onboarding, the node completes onboarding and returns without popping the
            // stack or fading.
            if (scenarioManager.IsCurrentlyRunningPreOnboarding())
            {
                scenarioManager.CompleteOnboardingAndContinue(true);
                return;
            }
        }

        // icing on the cake
        if(fadeOut) {
            ScreenFade.Active.FadeOut(0.5f, affectAudio:true);
            // A fixed 500 ms wait matches the 0.5 s fade so the pop happens on a black screen.
            await System.Threading.Tasks.Task.Delay(Mathf.RoundToInt(500));
        }

        

        // go into unit
        if (nextGraph)
        {
            Singleton<StepSequencer>.Instance.PopStackAndPlay(nextGraph);
        }
        else
        {
            Singleton<StepSequencer>.Instance.PopStackAndPlay(null);
        }
	}
}
