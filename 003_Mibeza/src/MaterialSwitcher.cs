/*
 * Replaces a source material with a replacement on renderers under this object's parent, matching
 * any material whose name contains the source name; one method sweeps every renderer, the other
 * changes one slot on one named renderer.
 */
using UnityEngine;

public class MaterialSwitcher : MonoBehaviour
{
    [SerializeField] private Material sourceMaterial = default;
    [SerializeField] private Material replacementMaterial = default;

    [SerializeField] private string renderObjectName;

    public void SwitchMaterial()
    {
        string search = sourceMaterial.name;

        foreach (var item in transform.parent.GetComponentsInChildren<Renderer>())
        {
            // Reading materials yields per-renderer instances whose names get an instance suffix,
            // so the match uses Contains, and the edited array must be assigned back below.
            Material[] mats = item.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i].name.Contains(search))
                    mats[i] = replacementMaterial;
            }
            item.materials = mats;
        }
    }

    public void SwitchSpecificMaterial(int materialIndex)
    {
        string searchMaterialName = sourceMaterial.name;
        var renderer = transform.parent.Find(renderObjectName).GetComponent<Renderer>();
        Material[] allSharedMaterials = renderer.sharedMaterials;

        if (allSharedMaterials[materialIndex].name.Contains(searchMaterialName))
        {
            allSharedMaterials[materialIndex] = replacementMaterial;
        }
        renderer.sharedMaterials = allSharedMaterials;
    }
}
