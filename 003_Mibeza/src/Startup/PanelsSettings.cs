using Mibeza.UI;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The settings panels of ApplicationUI: settings, privacy information, accessibility, debug.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        static SettingsMenuUI Settings(Transform panels)
        {
            return Panel<SettingsMenuUI>(panels, "Settings");
        }

        static DialogUI PrivacyInfo(Transform panels)
        {
            return Panel<DialogUI>(panels, "PrivacyInfo");
        }

        static AccessibilityMenu Accessibility(Transform panels)
        {
            return Panel<AccessibilityMenu>(panels, "Accessibility");
        }

        static DebugMenuUI Debug(Transform panels)
        {
            return Panel<DebugMenuUI>(panels, "Debug");
        }
    }
}
