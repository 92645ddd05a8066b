/*
 * Moves the rig camera to a named camera location in the loaded environment, found through the
 * scene's CameraLocationsBank. It optionally matches that location's field of view.
 */
using System;

using Mibeza;
using static Mibeza.Avatars.Avatar;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.VR;

[Serializable]
public class FixedLocationCameraDirection : BaseCameraDirection
{
    /// <summary>
    /// Compared with each location's hierarchy path, not with its object name.
    /// </summary>
    public string locationID;

    [Tooltip("If ON the camera won't reset before playing the direction. If OFF the camera will snap to the default position before playing.")]
    public bool startFromCurrentCameraPosition;

    public FixedLocationCameraDirection(string locationID = "")
    {
        this.locationID = locationID;
    }


    public override void PlayDirection(bool animate = false)
    {
        // The base always runs unanimated; animate only affects the camera moves below.
        base.PlayDirection(false);

        CameraLocationsBank cameraLocationsBank = UnityEngine.Object.FindObjectOfType<CameraLocationsBank>();
        if (cameraLocationsBank == null)
        {
            Debug.LogError("No CameraLocationsBank found in the scene. Please add one to the scene to play a fixed location camera direction.");
            return;
        }

        CameraLocation[] cameraLocations = cameraLocationsBank.GetCameraLocationsForCurrentScene();
        if (cameraLocations == null)
        {
            Debug.LogError("No camera locations found for the current scene.");
            return;
        }

        // There is no break, so every location whose path matches is applied in turn and the last
        // one wins.
        foreach (var location in cameraLocations)
        {
            // We're storing the hierarchy path in the subclass as its identifier
            if (location.GetPath() == locationID)
            {
                Camera virtualCamera = location.GetComponent<Camera>();

                var camController = PlayerRigManager.Instance.ActiveRig.CameraController;

                if (!startFromCurrentCameraPosition)
                {
                    camController.ResetToDefault();
                }

                camController.SetEyeAngle(0, 0, animate);

                camController.SetPositionAndRotation(location.transform.position, location.transform.rotation, animate);

                // The FOV changes only when the location carries a Camera component; otherwise the
                // current FOV stays.
                if (virtualCamera)
                {
                    camController.SetFOV(virtualCamera.fieldOfView, animate);
                }
            }
        }
    }
}
