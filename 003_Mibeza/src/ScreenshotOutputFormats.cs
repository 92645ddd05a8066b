/*
 * A ScriptableObject asset, created from the Mibeza/ScreenshotOutputFormats menu, listing formats.
 * Each format has a resolution (default 512 by 512), a background colour, a suffix and an alpha
 * flag.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Mibeza/ScreenshotOutputFormats", fileName="ScreenshotOutputFormats")]
public class ScreenshotOutputFormats : ScriptableObject
{
    [System.Serializable]
    public class Format
    {
        public Vector2 resolution = new Vector2(512.0f,512.0f);
        public Color backgroundColor;
        public string suffix;
        public bool alpha;
    }

    public Format[] formats;
}
