/*
 * Static helpers that instantiate a copy of an Avatar and destroy a spawned object at once, which
 * also works outside play mode.
 */
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

public class AvatarSeatToolsHelper : MonoBehaviour
{
    public static Avatar SpawnAvatar(Avatar avatarToSpawn)
    {
        return Instantiate(avatarToSpawn);
    }

    public static void DestroySpawnedAvatar(GameObject avatarToDestroy)
    {
        DestroyImmediate(avatarToDestroy);
    }
}
