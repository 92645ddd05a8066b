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
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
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
    public static class Crypto
    {
        public static byte[] ComputeMD5Hash(byte[] buffer)
        {
            return System.Security.Cryptography.MD5.HashData(buffer);
        }
    }
}
