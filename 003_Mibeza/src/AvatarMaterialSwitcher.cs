/*
 * Swaps a renderer's shared materials between two stored arrays, one for BDSP and one for URP.
 * SwitchToBDSP and SwitchToURP are parameterless wrappers around SwitchMaterials.
 */
using UnityEngine;
using static Mibeza.Reveal;

public class AvatarMaterialSwitcher : MonoBehaviour
{
    public Material[] urpMaterials;
    public Material[] bdspMaterials;
    public void SwitchMaterials(MaterialType materialType)
    {
        Renderer renderer = GetComponent<Renderer>();
        // Any MaterialType other than BDSP falls back to the URP array.
        if (materialType == MaterialType.BDSP)
            renderer.sharedMaterials = bdspMaterials;
        else
            renderer.sharedMaterials = urpMaterials;
    }

    /// <summary>
    /// Captures the renderer's current materials as the URP set; the BDSP set is filled only by
    /// assignment.
    /// </summary>
    public void Populate()
    {
        Renderer renderer = GetComponent<Renderer>();
        urpMaterials = renderer.sharedMaterials;
    }

    public void SwitchToBDSP()
    {
        SwitchMaterials(MaterialType.BDSP);
    }

    public void SwitchToURP()
    {
        SwitchMaterials(MaterialType.URP);
    }
}
