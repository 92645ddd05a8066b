/*
 * On Awake, creates numCopies instances of prefab parented under spawnAt, and skips this entirely
 * when no prefab is assigned.
 */
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
	[SerializeField] private GameObject prefab;
	[SerializeField] private Transform spawnAt;
	[SerializeField] int numCopies;

    void Awake()
	{
		if (prefab == null)
			return;

		for (int i = 0; i < numCopies; i++)
		{
			Instantiate(prefab, spawnAt);
		}
	}
}
