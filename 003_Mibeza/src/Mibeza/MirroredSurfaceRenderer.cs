using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Renders the mirror's reflection onto its surface. MirrorController drives it every frame:
    /// whether the reflection is on, how far the reflection plane is pulled in (zoom), and the
    /// reflection texture's size (Manual uses ManualSize texels).
    /// </summary>
    public class MirroredSurfaceRenderer : MonoBehaviour
    {
        public bool enableMirror = true;
        public float planeAdjust;

        public TextureSizeType TextureSize { get; set; } = TextureSizeType.Full;
        public int ManualSize { get; set; }
    }
}
