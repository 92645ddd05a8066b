// Stand-in for UnityEngine.UI's graphics (engine stand-in): Graphic, Image, RawImage and VertexHelper keep their values and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public bool preserveAspect { get; set; }

        private float fill = 1f;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class VertexHelper
    {
        /// <summary>
        /// Empty, leaving the mesh untouched; Unity writes the helper's vertices and triangles into
        /// it.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
        }
    }
}
