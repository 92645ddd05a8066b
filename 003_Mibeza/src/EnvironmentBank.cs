/*
 * Asset that lists environments by ID, each with an addressable scene reference and named areas
 * holding seat names. GetSceneReference maps an ID to its scene reference, logging the GUID on a
 * hit and an error on a miss.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "EnvironmentBank", menuName = "Mibeza/Bank/EnvironmentBank")]
public class EnvironmentBank : ScriptableObject
{
    [System.Serializable]
    public class EnvironmentEntry
    {
        public string ID;
        public AssetReference sceneAddressableReference;
        public List<SceneArea> sceneAreas;

        /// <summary>
        /// Null lists become empty lists, so an entry built through this constructor always has a
        /// sceneAreas list.
        /// </summary>
        public EnvironmentEntry(
            string environmentID = "DEFAULT_ENVIRONMENT_ID",
            AssetReference sceneAddressableReference = null,
            List<SceneArea> sceneAreas = null)
        {
            ID = environmentID;
            this.sceneAddressableReference = sceneAddressableReference;
            this.sceneAreas = sceneAreas ?? new List<SceneArea>();
        }

        [System.Serializable]
        public class SceneArea
        {
            public string areaID;
            public List<string> listOfSeats;

            public SceneArea(string areaID, List<string> listOfSeats)
            {
                this.areaID = areaID;
                this.listOfSeats = listOfSeats ?? new List<string>();
            }
        }
    }
    
    public List<EnvironmentEntry> environmentInfos = new List<EnvironmentEntry>();

    public AssetReference GetSceneReference(string sceneName)
    {
        // Only the argument is trimmed and stored IDs must match exactly, so " forest " finds
        // "forest" but not "Forest" or "forest ".
        sceneName = sceneName.Trim();

        // Find returns the first match, so with duplicate IDs the earliest entry wins.
        var foundScene = environmentInfos.Find(env => env.ID == sceneName);
        if (foundScene != null)
        {
            var reference = foundScene.sceneAddressableReference;
            Debug.Log($"'{sceneName}' GUID = {reference.AssetGUID}");
            return reference;
        }

        Debug.LogError($"Scene '{sceneName}' not found in EnvironmentBank.");
        // Callers receive null for an unknown ID.
        return null;
    }
}
