/*
 * Shows a notification dialog driven by Unity Remote Config. Init initialises Unity Services,
 * signs in anonymously if needed, subscribes ApplyRemoteConfig to FetchCompleted, and fetches.
 * Only a fetch that comes from Remote fills notificationData from the "notification" JSON key. The
 * timeline waits for that task, then shows the dialog only when the notification is on, its
 * deployment matches the launcher's deployment id, and the current bundle version is listed.
 * PostTimelineCR detaches the handler.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Mibeza.UI;
using Mibeza.Utility;
using Unity.Services.RemoteConfig;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Services.Authentication;
using Unity.Services.Core;
using static Mibeza.VoiceBankHandler;

namespace Mibeza
{
    public partial class NotificationPopupSequence : Sequence
    {
        [SerializeField] private DialogUI dialogUI;

        /// <summary>
        /// JsonUtility fills these fields by matching JSON keys to field names, so the remote JSON
        /// has to use these exact names.
        /// </summary>
        public class NotificationData
        {
            public bool notificationOn;
            public string deployment;
            public string notificationTitle;
            public string notificationText;
            public string[] bundleVersions;
        }

        private NotificationData notificationData;
        private const string notificationRemoteConfigKey = "notification";

        private async Task Init()
        {
            // Without internet, nothing is fetched, notificationData stays null, and no dialog is
            // shown.
            if (!AppSettings.Features.Internet)
                return;

            await InitializeRemoteConfigAsync();
            // The handler is attached before the fetch starts, so the completion event for this
            // fetch is caught.
            RemoteConfigService.Instance.FetchCompleted += ApplyRemoteConfig;
            await RemoteConfigService.Instance.FetchConfigsAsync(new userAttributes(),
                new appAttributes());
        }

        private async Task InitializeRemoteConfigAsync()
        {
            await UnityServices.InitializeAsync();
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }
        }
        private void ApplyRemoteConfig(ConfigResponse configResponse)
        {
            switch (configResponse.requestOrigin)
            {
                // Default and cached configs are ignored, so a notification is shown only from a
                // fresh remote fetch.
                case ConfigOrigin.Default:
                case ConfigOrigin.Cached:
                    break;
                case ConfigOrigin.Remote:
                    // If the key is missing, "{}" yields an object with default values, where
                    // notificationOn is false and no dialog is shown.
                    string json = RemoteConfigService.Instance.appConfig.GetJson(notificationRemoteConfigKey,"{}");
                    notificationData = new NotificationData();
                    JsonUtility.FromJsonOverwrite(json,notificationData);
                    break;
            }
        }

        protected override IEnumerator TimelineCR()
        {
            var task = Init();
            AppSettings.HardPauseAllowed = false;
            // A faulted task also counts as completed, so a failed Init ends the wait with
            // notificationData still null.
            yield return new WaitUntil(() => task.IsCompleted);
            if (notificationData != null && notificationData.notificationOn &&
                notificationData.deployment == Singleton<ApplicationLauncher>.Instance.DeploymentOptions.id &&
                notificationData.bundleVersions != null &&
                notificationData.bundleVersions.Contains(BuildInfo.BUNDLE_VERSION))
            {
                dialogUI.Populate(notificationData.notificationTitle, notificationData.notificationText,
                    Localisation.GetText("CONTINUE"));
                // The sequence stays on the dialog until RunCR finishes.
                yield return dialogUI.RunCR();
            }
        }

        protected override IEnumerator PostTimelineCR()
        {
            // Unsubscribing here keeps later fetches from reaching this handler after the sequence
            // ends.
            RemoteConfigService.Instance.FetchCompleted -= ApplyRemoteConfig;
            return base.PostTimelineCR();
        }
    }
}
