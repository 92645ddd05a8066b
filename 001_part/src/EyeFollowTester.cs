/*
 * On start, aims the avatar's eyes at the target and turns a FaceTowards under the target toward
 * the avatar's gaze target, so each faces the other.
 */
using Mibeza.Avatars;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;


public class EyeFollowTester : MonoBehaviour
{
    public Avatar avatar;
    public Transform lookAtTarget;
    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        if (avatar != null)
        {
            var eyes = avatar.gameObject.GetComponent<EyesAndHead>();
            // The search covers the target and its children, so FaceTowards may sit on a child
            // object.
            var face = lookAtTarget.GetComponentInChildren<FaceTowards>();
            eyes.lookAtTarget = lookAtTarget;
            face.target = avatar.gazeTarget.transform;
        }
    }
}
