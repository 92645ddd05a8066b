/*
 * Moves the active rig's camera to preset poses as an animation's speech parts change. While
 * enabled it listens to AnimationManager's speech-part event. On enable it also caches the camera
 * controller of the rig that is active at that moment. Entries in the inspector list are keyed by
 * speech id.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Animation;
using Mibeza;
using Mibeza.VR;

public class CameraHooks : MonoBehaviour
{
    [System.Serializable]
    public class CameraHookInfo
    {
        public string id;
        public Vector3 pos;
        public Vector3 rotation;
    }

    public List<CameraHookInfo> cameraHookInfos = new List<CameraHookInfo>();
    CameraController cameraController;

    void OnEnable()
    {
        Mibeza.Utility.Singleton<AnimationManager>.Instance.OnSpeechPartChange += OnSpeechChange;
        cameraController = PlayerRigManager.Instance.ActiveRig.CameraController;

    }

    void OnDisable()
    {
        Mibeza.Utility.Singleton<AnimationManager>.Instance.OnSpeechPartChange -= OnSpeechChange;
    }

    /// <summary>
    /// Applies every entry whose id equals the speech part id, in list order; ids with no entry
    /// leave the camera untouched.
    /// </summary>
    public void OnSpeechChange(string _id)
    {
        foreach (CameraHookInfo t in cameraHookInfos)
        {
            if (_id != t.id)
            {
                continue;
            }
            cameraController.ResetToDefault();
            cameraController.SetPosition(t.pos);
            cameraController.camera.transform.localRotation = Quaternion.Euler(t.rotation);
            cameraController.Rotate(t.rotation);
        }
    }
}
