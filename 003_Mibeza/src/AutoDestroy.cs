/*
 * Destroys its GameObject after the static Lifetime seconds, shared by all instances.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
	public static float Lifetime = 1;
	private void Start()
	{
        Invoke(nameof(DelayedDestroy), Lifetime);
	}

    private void DelayedDestroy()
    {
        Destroy(gameObject);
    }
}
