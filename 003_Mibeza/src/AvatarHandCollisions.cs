using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Runs Final IK by hand, solving at most once per rendered frame, and only after a physics step.
/// </summary>
public class AvatarHandCollisions : MonoBehaviour
{
    public IK[] components;

    private bool updateFrame;

    void Start()
    {
        // set down the update rate of Limbcollision
        components = GetComponents<IK>();
        foreach( IK c in components)
        {
            // Disabled so the IK components do not run their own update as well as the manual one
            // below.
            c.Disable();
        }
    }

    void FixedUpdate()
    {
        // Pose/Animation is updated at the start of the fixed frame, so order changes
        updateFrame = true;
    }

    // Update is called once per frame 
    void LateUpdate()
    {
        // Im doing this because updating finalIK on latedate and also FixedUpdate causes the IK to update twice per frame, and i
        // only neeed to update it once per fixedframe
        if( !updateFrame)
        {
            return;
        }

        updateFrame = false;
        foreach (IK c in components)
        {
            // If several FixedUpdates run in one frame, the solve still happens once. Frames with
            // no FixedUpdate skip it.
            c.GetIKSolver().Update();
        }
    }
}
