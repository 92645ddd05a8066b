using UnityEngine;
using Mibeza;
using Mibeza.Utility;

/// <summary>
/// Owns the single instance of the scenario's camera-locations prefab under this transform.
/// </summary>
public class CameraLocationsManager : MonoBehaviour
{
    // Needs to be called after the avatar is spawned because the camera direction might hide the avatar.
    public void InstantiateCameraLocations()
    {
        if (AppSettings.Features.VR)
        {
            return;
        }

        //Instantiate the camera locations scene only when we enter content, if outside content any existing instance will be destroyed
        if (StepSequencer.Instance.InsideContent())
        {
            // If there is already an instance of camera locations  from the last scenario destroy it first - it would have been destroyed when loading the new scene, but this happens too quick apparently
            if (transform.childCount > 0)
            {
                Transform cameraLocations = transform.GetChild(0);
                if (cameraLocations != null)
                {
                    Destroy(cameraLocations.gameObject);
                }
            }

            // Get the camera locations prefab from the current scenario
            GameObject cameraLocationPrefab = ScenarioManager.Instance.CurrentScenario.cameraDirectionBank?.cameraLocationsPrefab;
            if (cameraLocationPrefab != null)
            {
                Instantiate(cameraLocationPrefab, transform);
            }
        }
    }

   /// <summary>
   /// Editor variant with no VR or content checks and no removal of an earlier instance, so each
   /// call adds another copy.
   /// </summary>
   public void InstantiateCameraLocationsAnimEditor()
    {
        GameObject cameraLocationPrefab = ScenarioManager.Instance.CurrentScenario.cameraDirectionBank?.cameraLocationsPrefab;
        if (cameraLocationPrefab != null)
        {
            Instantiate(cameraLocationPrefab, transform);
        }
    }
}
