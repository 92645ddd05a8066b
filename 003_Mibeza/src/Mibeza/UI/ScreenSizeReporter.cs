/*
 * Reports the screen size used for UI layout. It gives the real Screen size, or a fixed width and
 * height once an override is set.
 */
using UnityEngine;

namespace Mibeza.UI
{
    static class ScreenSizeReporter
    {
        private static int overrideWidth;
        private static int overrideHeight;
        private static bool overrideDefault;

        public static void SetWidthHeightOverride(int widthOverride, int heightOverride)
        {
            overrideWidth = widthOverride;
            overrideHeight = heightOverride;

            overrideDefault = true;
        }

        public static void ClearOverride()
        {
            // Only the flag is cleared. The stored override values stay, but they are no longer
            // read.
            overrideDefault = false;
        }

        public static float Width => overrideDefault ? overrideWidth : Screen.width;
        public static float Height => overrideDefault ? overrideHeight : Screen.height;
    }
}
