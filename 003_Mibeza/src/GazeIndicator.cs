/*
 * Each frame sets the progress material's _Angle to progress times 360 degrees. A progress of 0
 * draws the full 360 circle.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GazeIndicator : Singleton<GazeIndicator>
{
    [SerializeField]
    public GameObject reticlePointer;

    [SerializeField]
    private MeshRenderer progressImage;

    public float progress = 0;

    private void Update()
    {
        float totalCircle = progress == 0.0f ? 1.0f : progress;
        // sharedMaterial changes the material asset itself, so every renderer that uses it shows
        // the same angle.
        progressImage.sharedMaterial.SetFloat("_Angle", totalCircle * 360.0f);
    }
}
