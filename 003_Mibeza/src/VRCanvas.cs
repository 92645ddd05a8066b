/*
 * Sets Camera.main as the world camera of the Canvas on this object when it wakes.
 */
using UnityEngine;

public class VRCanvas : MonoBehaviour
{
	private void Awake()
	{
		GetComponent<Canvas>().worldCamera = Camera.main;
	}
}
