/*
 * Plays a camera instruction through the camera director and can wait before exiting. In VR mode
 * it exits at once without calling base.OnEnter.
 */
using Mibeza;
using System.Threading.Tasks;
using UnityEngine;
using Mibeza.Utility;
using XNode;

[Node.NodeWidth(400), Node.NodeTint("#505050"), Node.CreateNodeMenu("Common/Camera Instruction")]
public class CameraDirectionNode : StepNode
{
    public CameraInstruction cameraInstruction;
    public float waitForSeconds;

    public override async void OnEnter()
    {
        if(AppSettings.Features.VR)
        {
            Debug.LogWarning("CameraDirectionNode is not supported in VR mode. Skipping.");
            OnExit("exit");
            return;
        }
        base.OnEnter();

        Singleton<CameraDirector>.Instance.PlayCameraInstruction(cameraInstruction);

        // The wait is rounded to whole milliseconds, so 1.25 seconds becomes 1250. A value of zero
        // or less skips the wait.
        if (waitForSeconds > 0) await Task.Delay(Mathf.RoundToInt(waitForSeconds * 1000));
        
        OnExit("exit");
    }
}
