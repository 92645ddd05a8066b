/*
 * Restores the default view: base handling runs unanimated, then CameraDirector resets the camera
 * and unhides any avatar it hid.
 */
using System;

using Mibeza;
using static Mibeza.Avatars.Avatar;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.VR;
using Random = UnityEngine.Random;
using Mibeza.Avatars;

[Serializable]
public class DefaultCameraDirection : BaseCameraDirection
{   
    public override void PlayDirection(bool animate = false)
    {
        base.PlayDirection(false);
        Singleton<CameraDirector>.Instance.ResetCamera();
    }
}
