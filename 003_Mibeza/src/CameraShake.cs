/*
 * Bobs a transform vertically using Perlin noise. StartShake and StopShake tween an intensity
 * toward 1 or 0 over rampDuration, and Update scales the offset by that intensity each frame.
 */
using DG.Tweening;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [SerializeField] private float verticalMaxOffset = 0.2f;
    [SerializeField] private float shakeSpeed = 10;
    [SerializeField] private float rampDuration = 1;

    [Range(0, 1)][SerializeField] private float shakeIntensity = 0;

    [SerializeField] private Transform targetTransform;

    private Vector3 initPosition;

    private void Start()
    {
        if (targetTransform == null)
        {
            targetTransform = transform;
        }

        initPosition = targetTransform.localPosition;
    }

    public void StartShake()
    {
        // Re-captures the rest position, so offsets are added to wherever the target sits at the
        // moment the shake starts.
        initPosition = targetTransform.localPosition;
        DOTween.To(() => { return shakeIntensity; }, (x) => shakeIntensity = x, 1, rampDuration);
    }

    public void StopShake()
    {
        targetTransform.localPosition = initPosition;
        DOTween.To(() => { return shakeIntensity; }, (x) => shakeIntensity = x, 0, rampDuration);
    }

    private void Update()
    {
        if(shakeIntensity==0)
        {
            return;
        }
        // Noise stays near 0..1, so the lift is always upward and reaches about intensity times
        // the max. For example, 0.5 × 0.2 gives at most about 0.1 units.
        float currentMax = shakeIntensity * verticalMaxOffset;

        Vector3 shakeMovement = Vector3.up * (Mathf.PerlinNoise(0, Time.time * shakeSpeed) * currentMax);
        targetTransform.localPosition = initPosition + shakeMovement;
    }
}
