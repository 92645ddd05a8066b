/*
 * Destroys the whole GameObject this component is on when its Destroy() is called.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour
{
    public void Destroy()
    {
        Destroy( gameObject );
    }
}
