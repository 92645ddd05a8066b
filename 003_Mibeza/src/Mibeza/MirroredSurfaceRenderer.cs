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

        [SerializeField] private TextureSizeType textureSize = TextureSizeType.Full;
        [SerializeField] private int manualSize = 1024;

        public TextureSizeType TextureSize
        {
            get => textureSize;
            set => textureSize = value;
        }

        public int ManualSize
        {
            get => manualSize;
            set => manualSize = value;
        }
    }
}
