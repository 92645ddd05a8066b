using RootMotion.FinalIK;
using UnityEngine;
using Mibeza.VR;

public class VRArmStretch : MonoBehaviour
{
    [Header("Setup")]
    public ArmSide arm = ArmSide.Left;
    public enum ArmSide { Left, Right }

    [Header("VRIK")]
    public VRIK vrik;
    [Tooltip("Start stretching forearm when target is this % of max reach (e.g. 0.95 = 95%)")]
    [Range(0.8f, 1f)]
    public float stretchStartRatio = 0.8f;

    [Tooltip("Amount to multiply the stretch by (e.g. 5 = more visible stretch)")]
    public float multiplier = 1;


    [Header("Smoothing")]
    public bool enableSmoothing = true;
    public float smoothingSpeed = 50f;

    private Transform upperArm;
    private Transform forearm;
    private Transform hand;
    private Transform target;

    private float defaultUpperLength;
    private float defaultLowerLength;
    private float defaultTotalLength;

    private Vector3 forearmOriginalPosition;
    private Vector3 currentOffset;

    void Start()
    {
        // Arm stretching is used only in VR; everywhere else the component turns itself off.
        if(!Mibeza.AppSettings.Features.VR)
        {
            this.enabled = false;
            return;
        }

        // Setup
        if (arm == ArmSide.Left)
        {
            upperArm = vrik.references.leftUpperArm;
            forearm = vrik.references.leftForearm;
            hand = vrik.references.leftHand;
            target = vrik.solver.leftArm.target;
        }
        else
        {
            upperArm = vrik.references.rightUpperArm;
            forearm = vrik.references.rightForearm;
            hand = vrik.references.rightHand;
            target = vrik.solver.rightArm.target;
        }

        if (upperArm == null || forearm == null || hand == null || target == null)
        {
            Debug.LogError("ForearmStretchAuto: Missing references.");
            this.enabled = false; 
            return;
        }

        // Lengths
        defaultUpperLength = Vector3.Distance(upperArm.position, forearm.position);
        defaultLowerLength = Vector3.Distance(forearm.position, hand.position);
        defaultTotalLength = defaultUpperLength + defaultLowerLength;

        // Currently humanoid and characters have asymmetric limb lengths, this forces them to the be equal average, so that the vr arm retargetting
        // scaling code is able to work properly, also it means not having to find limb lengths when changing avatar, just do it at configuration time
        var avgLowerLength = (defaultUpperLength + defaultLowerLength) / 2;
        defaultUpperLength = avgLowerLength;
        defaultLowerLength = avgLowerLength;
        defaultTotalLength = avgLowerLength * 2f;


        // The forearm position is recorded relative to the upper arm, so the base that the offset
        // is added to follows the rig as it moves.
        forearmOriginalPosition = upperArm.InverseTransformPoint(forearm.position);
        currentOffset = Vector3.zero;
    }

    void LateUpdate()
    {
        if(!Mibeza.AppSettings.Features.VR)
        {
            this.enabled = false;
            return;
        }

        float currentLength = Vector3.Distance(upperArm.position, target.position);
        float start = defaultTotalLength * stretchStartRatio;
        // Past the start distance, every extra metre of reach pushes the forearm by the multiplier
        // along its up axis, e.g. total 0.55 at ratio 0.8 starts at 0.44.
        float stretch = Mathf.Max(0f, currentLength - start) * multiplier;
        Vector3 extraStretch = forearm.up * stretch;

        // Apply stretching to forearm
        if (enableSmoothing)
        {
            // When the product reaches 1 or more, the lerp factor clamps and the offset snaps to
            // its target.
            currentOffset = Vector3.Lerp(currentOffset, extraStretch, Time.deltaTime * smoothingSpeed);
        }
        else
        {
            currentOffset = extraStretch;
        }
        forearm.position = upperArm.TransformPoint(forearmOriginalPosition) + currentOffset;
    }
}
