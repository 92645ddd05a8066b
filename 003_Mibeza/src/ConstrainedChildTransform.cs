/*
 * Lets an object follow a parent transform within limits. Attach records the offset from the
 * parent and the world position that serves as the centre. Each LateUpdate the followed position
 * is clamped to a box around that centre. Outside VR the rotation is also clamped per axis around
 * the starting rotation. Attach must run before Reattach, and nothing moves until it has.
 */
using Mibeza;
using UnityEngine;

public class ConstrainedChildTransform : MonoBehaviour
{
    public Vector3 maxMovement = new Vector3(0.2f, 0.0f, 0.1f);
    public Vector3 maxRotation = new Vector3(30.0f, 60.0f, 15.0f);//in degrees

    private Vector3 constraintCenter;
    private Transform parentTransform;
    private Vector3 offset;
    private Quaternion offsetRot;
    private Quaternion startRotation;
    private Vector3 diff;

    /// <summary>
    /// Stores the position offset in the target's local space and the rotation relative to the
    /// target. The current world position becomes the fixed centre for clamping.
    /// </summary>
    public void Attach(Transform target)
    {
        offset = target.InverseTransformPoint(transform.position);
        constraintCenter = transform.position;
        parentTransform = target;

        offsetRot = Quaternion.Inverse(target.rotation) * transform.rotation;
        startRotation = parentTransform.rotation * offsetRot;
    }

    /// <summary>
    /// Only changes the offset from the parent, so the clamping centre set by Attach stays where it
    /// was.
    /// </summary>
    public void Reattach(Vector3 worldPos)
    {
        offset = parentTransform.InverseTransformPoint(worldPos);
    }

    /// <summary>
    /// Replaces only the z limit with -0.2 and keeps x and y.
    /// </summary>
    public void SetMaxMovementV05()
    {
        this.maxMovement = new Vector3(this.maxMovement.x, this.maxMovement.y, -0.2f);
    }

    /// <summary>
    /// Clamps the per-axis Euler difference between rot and origin to ±limits. For example, with
    /// limits.y = 60 a 90 degree yaw difference becomes 60.
    /// </summary>
    public Quaternion ClampRotation(Quaternion origin, Quaternion rot, Vector3 limits)
    {
        diff = rot.eulerAngles - origin.eulerAngles;
        
        // Maps -360..360 differences to -180..180; for example 350 becomes -10, so a small turn is
        // not clamped as a large one.
        diff.x = Mathf.DeltaAngle(0f, diff.x);
        diff.y = Mathf.DeltaAngle(0f, diff.y);
        diff.z = Mathf.DeltaAngle(0f, diff.z);

        diff.x = Mathf.Clamp(diff.x, -limits.x, limits.x);
        diff.y = Mathf.Clamp(diff.y, -limits.y, limits.y);
        diff.z = Mathf.Clamp(diff.z, -limits.z, limits.z);

        return Quaternion.Euler(origin.eulerAngles + diff);
    }

    /// <summary>
    /// LateUpdate runs after the parent has moved this frame. Soft pause freezes the object in
    /// place.
    /// </summary>
    private void LateUpdate()
    {
        if (AppSettings.SoftPaused)
        {
            return;
        }

        if (parentTransform != null)
        {
            var pos = parentTransform.TransformPoint(offset);

            // The clamp is in world axes around the centre. For example, with centre x = 1,
            // maxMovement.x = 0.2 and a target x of 1.5, the result is 1.2.
            transform.position = new Vector3(
                Mathf.Clamp(pos.x, constraintCenter.x - maxMovement.x, constraintCenter.x + maxMovement.x),
                Mathf.Clamp(pos.y, constraintCenter.y - maxMovement.y, constraintCenter.y + maxMovement.y),
                Mathf.Clamp(pos.z, constraintCenter.z - maxMovement.z, constraintCenter.z + maxMovement.z)
            );
            
            if (!AppSettings.Features.VR)
            {
                transform.rotation = ClampRotation(startRotation, parentTransform.rotation * offsetRot, maxRotation);
            }
            else
            {
                transform.rotation = parentTransform.rotation * offsetRot;
            }
        }
    }
}
