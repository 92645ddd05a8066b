using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Mibeza.Utility;
using Mibeza.UI;

namespace Mibeza
{
    // Sequence that checks whether a microphone is available
    // and can be accessed
    public class PermissionCheckSequence : Sequence
    {
        [Header("Android Permissions")]
        public List<string> permissionIds = new List<string>();

        /// <summary>
        /// The _GO values are child object names and the _ID values are localisation keys for the
        /// permission dialog.
        /// </summary>
        const string MESSAGE_TITLE_GO = "Title";
        const string MESSAGE_TITLE_ID = "dialog/permission/header";

        const string MESSAGE_DESCRIPTION_GO = "Description";
        const string MESSAGE_DESCRIPTION_ID = "dialog/permission/text";

        public DialogUI dialogUI;

        protected override IEnumerator TimelineCR()
        {
            // We have no where to go back to here
            AppSettings.HardPauseAllowed = false;

            // First fade out screen
            yield return ScreenFade.Active.FadeOutCR(0.5f, true);

            // Request microphone permission
            yield return RequestMicrophonePermission();
        }

        private IEnumerator RequestMicrophonePermission()
        {
            // Was a microphone found during permisson request?
            if (Microphone.devices.Length == 0)
            {
                DashboardReporter.SetUserMetadata("Microphone ID", "No microphone found");
                BSLogger.Log("No microphone found during permission check", BSLogger.LogClassification.Info);
                // With no devices, the metadata and log entry are the only record, and the
                // sequence then finishes as normal.
                yield break; // no microphone found
            }

            // Quickly poll microphone to see if we need to request permission
            Microphone.Start(null, false, 1, 44100);

            // See if microphone is receiving data
            float startTime = Time.time;
            // A position above zero means samples are arriving, which shows access was granted.
            // Starting the one-second, 44100 Hz clip on the default device (null) is what triggers
            // the permission request where one is needed.
            while (Microphone.GetPosition(null) <= 0)
            {
                // Gives up after 2 seconds of no samples. The check runs before the yield, so the
                // first frame is always polled.
                if (Time.time - startTime > 2.0f)
                {
                    DashboardReporter.SetUserMetadata("Microphone ID", "Microphone access timed out during permission check");
                    BSLogger.Log("Microphone access timed out during permission check", BSLogger.LogClassification.Info);
                    break; // microphone access timed out
                }
                yield return null;
            }

            // Runs on both success and timeout, so the default device is always released before
            // the sequence moves on.
            Microphone.End(null);
        }
    }
}
