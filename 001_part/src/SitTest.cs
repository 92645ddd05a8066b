using Mibeza.Avatars;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

public class SitTest : MonoBehaviour
{
    public Avatar harry;
    public Avatar other;
    public Transform root;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // IK is disabled before idling so both avatars hold the plain animated pose.
        harry.SetIK(false);
        harry.SetToIdleAnimation();
        other.SetIK(false);
        other.SetToIdleAnimation();
    }

    private void LateUpdate()
    {
        // LateUpdate runs after Update each frame, keeping the root pinned at its parent's origin.
        root.localPosition = Vector3.zero;
    }
}
