/*
 * Fades the active screen in or out over the set duration, optionally affecting audio too. The
 * node exits either at once or after waiting out the duration.
 */
using Mibeza.Utility;
using UnityEngine;
using XNode;
using Mibeza;

[Node.CreateNodeMenu("Common/Fade In Out")]
public class FadeNode : StepNode
{
    public enum FadeMode { FadeIn, FadeOut }

    public FadeMode fadeMode;
    public float duration = 0.5f;
    [Tooltip("The FadeScreen adjusts the audio as well as the black screen. Tick to not affect audio volume.")]
    public bool affectAudio = true;
    [Tooltip("The node doesn't exit before the fade is complete.")]
    public bool waitForFade;

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public async override void OnEnter() {
        base.OnEnter();
        switch (fadeMode)
        {
            case FadeMode.FadeIn:
                ScreenFade.Active.FadeIn(duration, affectAudio: affectAudio);
                break;
            case FadeMode.FadeOut:
                ScreenFade.Active.FadeOut(duration, affectAudio: affectAudio);
                break;
        }

        // The wait is a timer of the same length, not a callback from the fade, so 0.5 seconds
        // waits 500 milliseconds. Without waitForFade, the next node starts while the fade is
        // still running.
        if (waitForFade)
            await System.Threading.Tasks.Task.Delay(Mathf.RoundToInt(duration * 1000));

        OnExit("exit");
    }
}
