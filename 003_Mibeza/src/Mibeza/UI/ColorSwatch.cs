using UnityEngine;

namespace Mibeza.UI
{
    /// <summary>
    /// Named colours of the UI palette.
    /// </summary>
    public static class ColorSwatch
    {
        public static readonly Color32 White = new Color32(255, 255, 255, 255);
        public static readonly Color32 Moon = new Color32(236, 239, 244, 255);
    }
}
