/*
 * An asset holding a list of box-collider descriptions, each tied to a bone name with a center,
 * size and trigger flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarCollisionsData : ScriptableObject
{
    [System.Serializable]
    public class ColliderInfo
    {
        public string   bone;
        public Vector3  center;
        public Vector3  size;
        public bool     isTrigger;

        public ColliderInfo(string bone, Vector3 center, Vector3 size, bool isTrigger)
        {
            this.bone = bone;
            this.center = center;
            this.size = size;
            this.isTrigger = isTrigger;
        }
    }

    /// <summary>
    /// Order and bone names are whatever the asset holds; nothing here validates them.
    /// </summary>
    public List<ColliderInfo>   colliders;
}
