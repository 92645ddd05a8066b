/*
 * In LateUpdate, after regular updates, sets the target's world position to the stored position on
 * every frame.
 */
using UnityEngine;

public class LateUpdateOverrideTransform : MonoBehaviour
{
    public Transform target;
    public Vector3 position;
    public Vector3 rotation;

    private void LateUpdate()
    {        
        if (target)
        {
            target.position = position;
        }
    }
}
