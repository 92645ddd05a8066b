/*
 * Moves a rigidbody with frozen rotation toward a target each physics step, using a velocity that
 * closes the gap in one step and copying the target's rotation.
 */
using UnityEngine;

public class PhysicsHand : MonoBehaviour
{
    [SerializeField] private Transform target;
    private Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
    }

    void FixedUpdate()
    {
        rb.velocity = (target.position - transform.position) / Time.fixedDeltaTime;
        rb.rotation = target.rotation;
    }
}
