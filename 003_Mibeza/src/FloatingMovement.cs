using UnityEngine;

public class FloatingMovement : MonoBehaviour
{
    public float speed = 1f;           // Speed of the periodic movement
    public float amplitude = 0.00002f; // Amplitude of the periodic motion

    /// <summary>
    /// Adds to the current y every frame, so the offset accumulates rather than oscillating about a
    /// fixed point.
    /// </summary>
    void Update()
    {
        // Move the game object up and down using a sine wave
        transform.position = new Vector3(
            transform.position.x,
            transform.position.y + Mathf.Sin(Time.time * speed) * amplitude,
            transform.position.z
        );
    }
}
