using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class MibezaUIEditorSpawner : MonoBehaviour
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("Mibeza/Spawn Prefab")]
    protected static GameObject SpawnAndSetupPrefab()
    {
        string ResourcePath = "Prefabs/MibezaUIEditor";
        string PrefabPath = "Assets/08-Code/Mibeza/ScenarioRuntime/Resources/Prefabs/MibezaUIEditor.prefab";

        if (TryGetSelectedFolder(out string selectedFolder))
        {
            PrefabPath = selectedFolder + "/MibezaUIEditor.prefab";
        }

        GameObject prefab = Resources.Load<GameObject>(ResourcePath);

        if (prefab != null)
        {
            GameObject instance = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
            ResetSpawnedObjectTransform(instance);
            Selection.activeObject = instance;
            return instance;
        }
        else
        {
            Debug.LogWarning("Prefab not found at " + PrefabPath);
        }

        return null;
    }

    private static void ResetSpawnedObjectTransform(GameObject instance)
    {
        instance.transform.position = new Vector3(0f, 2f, 2f);
        instance.transform.rotation = new Quaternion(0, 0, 0, 1);
        instance.transform.localScale = new Vector3(1, 1, 1);
    }
    
    static bool TryGetSelectedFolder(out string selectedFolder)
    {
        Object[] selectedObjects = Selection.GetFiltered(typeof(Object), SelectionMode.Assets);

        if (selectedObjects.Length > 0)
        {
            string assetPath = AssetDatabase.GetAssetPath(selectedObjects[0]);

            // If the selection is a folder, return its path
            if (AssetDatabase.IsValidFolder(assetPath))
            {
                selectedFolder = assetPath;
                return true;
            }
        }

        selectedFolder = null;
        return false;
    }
#endif
}
