using UnityEngine;

namespace Mibeza.VR
{
    /// <summary>
    /// Passed to VRControllerAnimCurveHand to determine if the animation transition to be used is pointing/thumbsup and its name - should exist on Animator and be jumped to via CrossFade().
    /// </summary>
    public class HandPose : MonoBehaviour
    {
        /// <summary>
        /// These are set in the Inspector, and the properties below expose them read-only.
        /// </summary>
        [SerializeField] bool m_allowPointing;
        [SerializeField] bool m_allowThumbsUp;
        [SerializeField] HandPoseId m_poseId;
        public bool AllowPointing => m_allowPointing;
        public bool AllowThumbsUp => m_allowThumbsUp;
        public HandPoseId PoseId => m_poseId;
    }
}
