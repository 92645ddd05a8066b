using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Mibeza;
using Mibeza.Utility;
using Debug = UnityEngine.Debug;

/// <summary> Stores references to the camera locations for a certain scene. </summary>
public class CameraLocationsBank : MonoBehaviour
{
    /// <summary>
    /// Pairs a scene asset with the camera locations authored for that scene.
    /// </summary>
    [System.Serializable]
    public class SceneCameraLocations
    {
        public AssetReference sceneReference;
        public CameraLocation[] locations;
    }

    public List<SceneCameraLocations> camerasBank;

    // This is used by a fixed camera direction node and is not safe to use outside the play mode since loaded scene objects
    // get destroyed, however the current staging is loaded
    public CameraLocation[] GetCameraLocationsForCurrentScene()
    {
        foreach (var sceneCameras in camerasBank)
        {
            if (sceneCameras.sceneReference.AssetGUID == EnvironmentManager.Instance.LoadedEnvironmentRef.AssetGUID)
            {
                return sceneCameras.locations;
            }
        }

        return null;
    }

    // This method can be used in the editor without entering play mode
    public CameraLocation GetCameraLocationByID(string id)
    {
        var currentSceneRef = EnvironmentManager.Instance.currentStaging.Scene;
        foreach (var sceneCameras in camerasBank)
        {
            if (sceneCameras.sceneReference.AssetGUID == currentSceneRef.AssetGUID)
            {
                foreach (var location in sceneCameras.locations)
                {
                    // We're storing the hierarchy path in the subclass as its identifier
                    if (location.name == id)
                    {
                        return location;
                    }
                }
            }
        }

        return null;
    }
}
