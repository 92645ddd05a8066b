/*
 * Makes an object pulse and spin, with speeds picked once at Start from the serialized ranges.
 */
using UnityEngine;

public class TwinkleAnimation : MonoBehaviour
{
    [SerializeField] Vector2 minMaxScaleSpeed = new Vector2(5, 10);
    [SerializeField] Vector2 minMaxRotationSpeed = new Vector2(50, 100);
    [SerializeField] float scaleAmount = 0.25f;

    float scaleSpeed;
    float rotationSpeed;

    // Start is called before the first frame update
    void Start()
    {
        scaleSpeed = Random.Range(minMaxScaleSpeed.x, minMaxScaleSpeed.y);
        rotationSpeed = Random.Range(minMaxRotationSpeed.x, minMaxRotationSpeed.y);
    }

    private void Update()
    {
        // Scale follows the sine of time, swinging between 1 and -1 on every axis; a scale speed
        // of 5 repeats about every 1.26 seconds.
        transform.localScale = Vector3.one * Mathf.Sin(Time.time * scaleSpeed);
        transform.localRotation = Quaternion.Euler(0, 0, Time.time * rotationSpeed);
    }

}
