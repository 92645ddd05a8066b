/*
 * Spins its object every frame around its own local axes, at xSpeed, ySpeed and zSpeed degrees per
 * second.
 */
using UnityEngine;

public class SimpleRotater : MonoBehaviour
{
    public float xSpeed;
    public float ySpeed;
    public float zSpeed;

    private void Update()
    {
        gameObject.transform.Rotate( ( new Vector3( xSpeed, ySpeed, zSpeed ) * Time.deltaTime ), Space.Self );
    }
}
