using System.Collections.Generic;
using Mibeza;
using UnityEngine;

/// <summary>
/// Sets a material's emission colour to the most frequent colour of another renderer's emission
/// map.
/// </summary>
public class EmissionColorUpdater : MonoBehaviour
{
    #region Variables

    // The material with emission to update
    [Header("References")]
    public Material materialWithEmission;

    // The reference material to sample the emission map from
    [Tooltip("Most likely to be the TV->Screen object")]
    public Renderer rendererObj;

    // The property name for the emission map and color in Unity standard material
    private const string EMISSION_MAP_PROPERTY_REFERENCE = "_EmissionMap";
    private const string EMISSION_COLOR_PROPERTY_REFERENCE = "_EmissionColor";

    [Header("Settings")]
    public float intensity = 20f;

    #endregion


    #region MyRegion

    /// <summary>
    /// Does nothing beyond logging an error when Validation fails.
    /// </summary>
    public void UpdateEmission()
    {
        if (!Validation())
        {
            return;
        }

        // Get the emission map texture from the reference material
        var emissionMap = rendererObj.sharedMaterial.GetTexture(EMISSION_MAP_PROPERTY_REFERENCE) as Texture2D;

        // Get the most common color from the emission map
        var color = GetMostCommonColor(emissionMap) * intensity;

        // Assign the most common color to the material's emission color
        materialWithEmission.SetColor(EMISSION_COLOR_PROPERTY_REFERENCE, color * Mathf.LinearToGammaSpace(1f));

        // Enable emission on the target material
        materialWithEmission.EnableKeyword("_EMISSION");
    }

    /// <summary>
    /// Needs a readable texture; Validation checks this before the call.
    /// </summary>
    private Color GetMostCommonColor(Texture2D texture)
    {
        var pixels = texture.GetPixels();

        // Keys are exact colour values, so near-identical shades are counted apart.
        var colorCount = new Dictionary<Color, int>();

        foreach (var pixel in pixels)
        {
            // Skip fully transparent pixels
            if (pixel.a == 0)
            {
                continue;
            }

            if (colorCount.ContainsKey(pixel))
            {
                colorCount[pixel]++;
                continue;
            }

            colorCount[pixel] = 1;
        }

        var mostCommonColor = Color.black;
        var maxCount = 0;
        foreach (var kvp in colorCount)
        {
            // Strict comparison keeps the first colour met when counts tie.
            if (kvp.Value <= maxCount)
            {
                continue;
            }

            mostCommonColor = kvp.Key;
            maxCount = kvp.Value;
        }
        // Returns black when every pixel is fully transparent or the texture is empty.
        return mostCommonColor;
    }

    private bool Validation()
    {
        if (materialWithEmission == null || rendererObj == null)
        {
            Debug.LogError("Material or reference object is not assigned.");

            return false;
        }

        // Ensure the reference material has a valid emission map
        if (rendererObj == null || rendererObj.sharedMaterial == null)
        {
            Debug.LogError("The reference object does not have a valid Renderer or Material.");

            return false;
        }
        var referenceMaterial = rendererObj.sharedMaterial;

        if (!referenceMaterial.HasProperty(EMISSION_MAP_PROPERTY_REFERENCE))
        {
            Debug.LogError("The reference material does not have the property '_EmissionMap'.");

            return false;
        }
        var emissionMap = referenceMaterial.GetTexture(EMISSION_MAP_PROPERTY_REFERENCE) as Texture2D;

        // Explicitly check and print if texture is null or 'EmissionMap' is assigned
        if (emissionMap == null || !emissionMap.isReadable)
        {
            Debug.LogError("The emission map is not readable or is missing. Enable 'Read/Write' in the texture import settings.");
            return false;
        }

        return true;
    }
    #endregion

}
