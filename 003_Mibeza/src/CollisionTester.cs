/*
 * Logs this object's name, the other object's name and the other collider on each collision or
 * trigger entry.
 */
using UnityEngine;

public class CollisionTester : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log($"Collision\t GO: {gameObject.name}, Col GO:{collision.gameObject.name}, Col Collider: {collision.collider}");
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log($"Trigger\t GO: {gameObject.name}, Col GO:{other.gameObject.name}, Col Collider: {other}");
    }
}
