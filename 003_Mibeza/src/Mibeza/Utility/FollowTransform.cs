/*
 * Makes this object track another transform's position and rotation without being parented to it.
 * Start can capture the current offset from the target. Update then reapplies the target's pose
 * combined with that offset every frame, either through the Rigidbody's MovePosition and
 * MoveRotation or by writing the transform directly. UpdatePositionNow runs the same step on
 * demand.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza.Utility
{
    /// <summary>
    /// Same as Unity's "Constraint" functionality, but saves MB overhead. Use this instead of "parent" when you want the child transformation to maintain independence. 
    /// </summary>
    [ExecuteInEditMode]
    public class FollowTransform : MonoBehaviour
    {
        [Tooltip("If on then it will recalculate the offset on start")] [FormerlySerializedAs("preserveOffset")] 
        [SerializeField] private bool preserveStartingOffset = true;
        [Tooltip("If on, the transform will be updated during Edit Mode")]
        [SerializeField] private bool updateInEditMode = false;
        public bool useRigidbody = false;
        
        // offsets
        [Header("Offsets")]
        [SerializeField] private Vector3 posOffset = Vector3.zero;
        [SerializeField] private Quaternion rotOffset = Quaternion.identity;

        Rigidbody rigidbody;
        public Transform targetTransform;
        
        /// <summary>
        /// Requires targetTransform to be set. posOffset is a world-space difference, so it does
        /// not turn with the target. rotOffset is relative to the target, so
        /// targetTransform.rotation * rotOffset gives back the current rotation.
        /// </summary>
        void FixOffset()
        {
            posOffset = transform.position - targetTransform.position;
            rotOffset = Quaternion.Inverse(targetTransform.rotation) * transform.rotation;
        }

        void Start()
        {
            // The Rigidbody is only fetched when useRigidbody is on; otherwise rigidbody stays
            // null and the direct transform branch is used.
            if (useRigidbody)
                rigidbody = GetComponent<Rigidbody>();
            
            // When edit-mode updating is on, the serialized offsets are kept as set instead of
            // being recaptured.
            if (!updateInEditMode && preserveStartingOffset)
            {
                FixOffset();
            }
        }

        void Update()
        {
            // Because of ExecuteInEditMode this also runs outside play mode, where it only acts if
            // updateInEditMode is set.
            if (!Application.isPlaying && !updateInEditMode)
                return;
            
            if (targetTransform)
            {
                if (rigidbody)
                {
                    rigidbody.MovePosition(targetTransform.position + posOffset);
                    rigidbody.MoveRotation(targetTransform.rotation * rotOffset);
                }
                else
                {
                    transform.position = targetTransform.position + posOffset;
                    transform.rotation = (targetTransform.rotation * rotOffset);
                }   
            }
        }

        public void UpdatePositionNow()
        {
            if (targetTransform)
            {
                if (rigidbody)
                {
                    rigidbody.MovePosition(targetTransform.position + posOffset);
                    rigidbody.MoveRotation(targetTransform.rotation * rotOffset);
                }
                else
                {
                    transform.position = targetTransform.position + posOffset;
                    transform.rotation = (targetTransform.rotation * rotOffset);
                }   
            }
        }
    }
}
