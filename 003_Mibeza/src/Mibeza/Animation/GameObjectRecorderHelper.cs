/*
 * Builds a transform's slash-separated path relative to a root, leaving out the root's own name,
 * and returns an empty string when the target is the root itself.
 */
using UnityEngine;

namespace Mibeza.Animation
{
    public static class GameObjectRecorderHelper
    {
        public static string GetTransformPathName(Transform rootTransform, Transform targetTransform)
        {
            string pathName = targetTransform.name;
            Transform currentNode = targetTransform;
            if (currentNode == rootTransform)
                return "";
            // Prepends each ancestor below the root, so root R with child A holding target B gives
            // "A/B".
            while (currentNode.parent != rootTransform)
            {
                pathName = currentNode.parent.name + "/" + pathName;
                currentNode = currentNode.parent;
            }
            return pathName;
        }
    }
}
