/*
 * Swaps the shared materials on a list of avatar renderers between two prepared sets and
 * broadcasts which set is now active. Each MeshConfig pairs a renderer with a URP array and a BDSP
 * array sized to its material slots. ChangeToURPMaterials and ChangeToBDSPMaterials assign one
 * array to every listed renderer, record the type, and then raise the static OnMaterialTypeChanged
 * event.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mibeza
{
    public class AvatarMeshConfig : MonoBehaviour
    {
        public enum MaterialType
        {
            None,
            URP,
            BDSP,
        }

        [System.Serializable]
        public class MeshConfig
        {
            public Renderer renderer;
            public Material[] URPMaterials;
            public Material[] BDSPMaterials;

            //so you don't need to fill it in manually
            public MeshConfig(Renderer renderer)
            {
                this.renderer = renderer;
                // Both arrays start with one empty slot per shared material, so they line up with
                // the renderer's slots and only need filling in.
                URPMaterials = new Material[renderer.sharedMaterials.Length];
                BDSPMaterials = new Material[renderer.sharedMaterials.Length];
            }
        }

        [ReadOnly]
        public MaterialType currentMaterialType;

        [Header("Material settings")]
        public List<MeshConfig> meshesConfigs;

        public static event System.Action<MaterialType> OnMaterialTypeChanged;
        
        public void ChangeToURPMaterials()
        {
            // An unset or empty list logs an error and returns before currentMaterialType or the
            // event changes.
            if(meshesConfigs == null || meshesConfigs.Count == 0)
            {
                Debug.LogError("Meshes config not set up. Please run SetupMeshesConfig first.");
                return;
            }

            foreach (var config in meshesConfigs)
            {
                config.renderer.sharedMaterials = config.URPMaterials;
            }

            currentMaterialType = MaterialType.URP;

            OnMaterialTypeChanged?.Invoke(currentMaterialType);
        }
        public void ChangeToBDSPMaterials()
        {
            if (meshesConfigs == null || meshesConfigs.Count == 0)
            {
                Debug.LogError("Meshes config not set up. Please run SetupMeshesConfig first.");
                return;
            }

            foreach (var config in meshesConfigs)
            {
                config.renderer.sharedMaterials = config.BDSPMaterials;
            }

            currentMaterialType = MaterialType.BDSP;

            OnMaterialTypeChanged?.Invoke(currentMaterialType);
        }
    }
}
