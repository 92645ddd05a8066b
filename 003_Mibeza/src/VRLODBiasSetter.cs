using UnityEngine;
using Mibeza.VR;
using Mibeza.Utility;
using Mibeza;

/// <summary>
/// Sets the game object's lodBias based on the VR FoV.
/// </summary>
public class VRLODBiasSetter : MonoBehaviour
{
    private const float DEFAULT_NON_VR_FOV = 60;
    private static float? s_baseLodBias;
    void Start()
    {
        if (AppSettings.Features.VR)
        {
            if (Singleton<PlayerRigManager>.Instance?.ActiveRig != null)
            {
                // Scales lodBias by tan(fov/2) over tan(30°); a 90° headset FoV gives 1/0.577,
                // about 1.73 times.
                var defaultFOV = DEFAULT_NON_VR_FOV * Mathf.Deg2Rad;
                var fov = Singleton<PlayerRigManager>.Instance.ActiveRig.camera.fieldOfView * Mathf.Deg2Rad;

                // The multiplication works on a global setting, so it is applied to the original value.
                if (!s_baseLodBias.HasValue)
                    s_baseLodBias = QualitySettings.lodBias;
                QualitySettings.lodBias = s_baseLodBias.Value * Mathf.Tan(fov/2.0f) / Mathf.Tan(defaultFOV/2);
            }
        }
    }
}
