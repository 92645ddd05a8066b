/*
 * Moves this object every frame to the head bone of the active avatar's IK, plus a serialized
 * offset. Until that IK is found, it polls AvatarManager. Once cached, the reference is kept even
 * if a different avatar becomes active.
 */
using Mibeza.Utility;
using RootMotion.FinalIK;
using UnityEngine;

namespace Mibeza.Avatars
{
    public class AvatarHeadTracking : MonoBehaviour
    {
        [SerializeField]
        private Vector3 offset = Vector3.zero;
        private VRIK ikTarget;

        // Update is called once per frame
        void Update()
        {
            if (ikTarget != null) {
                transform.position = ikTarget.references.head.position + offset;
            }
            else {
                if (Singleton<AvatarManager>.IsInstantiated) {
                    ikTarget = Singleton<AvatarManager>.Instance.activeAvatar.ik;
                }
            }
        }
    }
}
