/*
 * Sets the active render pipeline to NoVRSettings when the component starts; a null asset selects
 * Unity's built-in pipeline.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Mibeza
{
    public class PlatformRenderSettings : MonoBehaviour
    {
        [SerializeField] public RenderPipelineAsset VRSettings = null;
        [SerializeField] public RenderPipelineAsset NoVRSettings = null;

        private void Start()
        {
            GraphicsSettings.renderPipelineAsset = NoVRSettings;
        }
    }
}
