/*
 * Each frame turns this object to face the target, then adds the offset as a rotation in local
 * space.
 */
using UnityEngine;

public class FaceTowards : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    void Start()
    {
        
    }

    void Update()
    {
        if (target)
        {
            transform.LookAt(target);

            transform.Rotate(offset);
        }
    }
}
