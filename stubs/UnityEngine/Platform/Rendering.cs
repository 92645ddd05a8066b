// Stand-in for UnityEngine.Rendering's pipeline settings, UnityEngine.Rendering.Universal's asset and UnityEngine.Windows' Crypto (engine stand-in): plain values.
namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset renderPipelineAsset
        {
            get { return defaultRenderPipeline; }
            set { defaultRenderPipeline = value; }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
    }
}

namespace UnityEngine.Windows
{
    /// <summary>
    /// Empty in this stub; Unity's Crypto has MD5 and SHA-1 hash methods.
    /// </summary>
    public static class Crypto
    {
    }
}
