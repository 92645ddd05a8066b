/*
 * Shows or hides this object, or each of its direct children, once in Start. The choice depends on
 * whether the app runs in VR, on a mobile platform, or with the reporting handler set to
 * FENRATRAReporting.
 */
using UnityEngine;

namespace Mibeza
{
    public class PlatformDependent : MonoBehaviour
    {
        private enum Platform
        {
            // NOTE: To keep the enum in sync with existing inspector variables, all new constants must be added to the bottom of this enum.
            VR,
            NoVR,
            Any,
            MobileOnly
        }

        [SerializeField] private Platform displayOnPlatform = default;

        /// <summary>
        /// When set, the reporting-handler check replaces the platform result entirely.
        /// </summary>
        [SerializeField] private bool onMibezaCloudServicesOnly = default;

        /// <summary>
        /// When set, this object stays as it is and only its direct children are switched on or
        /// off.
        /// </summary>
        [SerializeField] private bool childrenOnly = default;

        private void Start()
        {
            // VR shows only in VR, NoVR shows only outside VR, and Any always shows; MobileOnly is
            // decided separately below.
            bool display = AppSettings.Features.VR == (displayOnPlatform == Platform.VR) || displayOnPlatform == Platform.Any;

            if (displayOnPlatform == Platform.MobileOnly)
            {
                // MobileOnly shows only on iOS or Android, whether VR is on or not.
                if (AppSettings.Platform == AppSettings.Platforms.IOS || AppSettings.Platform == AppSettings.Platforms.ANDROID)
                {
                    display = true;
                }
                else
                {
                    display = false;
                }
            }

            if (onMibezaCloudServicesOnly)
            {
                // For example, a VR-only object in a non-VR build is still shown when the handler
                // is FENRATRAReporting.
                display = ReportingManager.Handler is FENRATRAReporting;
            }

            if (!childrenOnly)
            {
                gameObject.SetActive(display);
            }
            else
            {
                // Only direct children are switched; deeper descendants keep their own active
                // flags.
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(display);
                }
            }
        }
    }
}
