/*
 * A sequence step that either downloads named environments and avatars through AddressablesManager
 * or unloads loaded avatars and the active scene, as chosen by the Config mode. A loading popup
 * covers the work and is hidden once the chosen branch finishes. Downloads run one at a time, and
 * each task is polled until it completes. A failure shows a localised error popup and waits for
 * it, then moves on to the next item instead of stopping.
 */
using UnityEngine;
using System;
using System.Collections;
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine.SceneManagement;

namespace Mibeza
{
    /// <summary>
    /// Used for downloading and unloading assets at runtime.
    /// </summary>
    public class DynamicDownloadableContentSequence : Sequence
    {
        [ReadOnly]
        public Config config;
        /// <summary>
        /// Seconds the screen takes to fade out before unloading starts.
        /// </summary>
        float unloadFadeDuration = 1f;

        protected override IEnumerator TimelineCR()
        {
            // Hard pause is switched off before any loading or unloading begins.
            AppSettings.HardPauseAllowed = false;
            if (config == null)
            {
                Debug.LogError("No DynamicDownloadableContentData found");
                // StackTrace(1, true) skips this frame and keeps file and line details where
                // available; the result goes to the error handler under code E001.
                System.Diagnostics.StackTrace s = new System.Diagnostics.StackTrace(1, true);
                Singleton<ErrorHandlingManager>.Instance.HandleError("E001", s.ToString());
                yield break; // Exit the coroutine
            }

            SystemUIManager.PopupOptions popupOptions = new SystemUIManager.PopupOptions
            {
                message = Localisation.GetText("loading"),
                title = string.Empty,
                button1 = string.Empty,
                button2 = string.Empty,
                button3 = string.Empty
            };
            SystemUIManager.Show(SystemUIManager.UIType.Loading, popupOptions);

            switch (config.mode)
            {
                case Mode.Load:
                    yield return DownloadData(config);
                    break;
                case Mode.Unload:
                    yield return UnloadAndReleaseAll();
                    break;
            }

            SystemUIManager.Hide();
        }

        private IEnumerator DownloadData(Config config)
        {
            int numOfEnvironments = config.environments.Length;
            int numOfAvatars = config.avatars.Length;

            // An empty list only raises a popup; the matching loop below then runs zero times.
            if (numOfEnvironments == 0)
            {
                yield return ShowErrorPopup("dynamicContent/download/environment/null",
                    "Customisation Object Returned Null: Check EnvironmentKey or Backend");
            }
            if (numOfAvatars == 0)
            {
                yield return ShowErrorPopup("dynamicContent/download/avatar/null",
                    "Customisation Object Returned Null: Check AvatarKey or Backend");
            }

            // Download environments sequentially.
            for (int i = 0; i < numOfEnvironments; i++)
            {
                var sceneTask = AddressablesManager.DownloadSceneBasicAync(config.environments[i]);
                // The task is polled every frame, so the coroutine waits without blocking the main
                // thread.
                yield return new WaitUntil(() => sceneTask.IsCompleted) ;

                if (sceneTask.Result == null || sceneTask.Result.passed == false)
                {
                    yield return ShowErrorPopup("dynamicContent/download/environment/error",
                        "Failed to download environment: " + config.environments[i]);
                }
            }

            // Download avatars sequentially.
            for (int i = 0; i < numOfAvatars; i++)
            {
                var downloadAvatarTask = AddressablesManager.DownloadAvatarsBasicAsync(config.avatars[i]);
                yield return new WaitUntil(() => downloadAvatarTask.IsCompleted);

                // The load below still runs after a failed download.
                if (downloadAvatarTask.Result == null || !downloadAvatarTask.Result.passed)
                {
                    yield return ShowErrorPopup("dynamicContent/download/avatar/error",
                        "Failed to download avatar: " + config.avatars[i]);
                }

                var loadAvatarTask = AddressablesManager.LoadAvatarAsync(config.avatars[i], false);
                yield return new WaitUntil(() => loadAvatarTask.IsCompleted);
            }
        }

        private IEnumerator UnloadAndReleaseAll()
        {
            var avatarManager = Singleton<AvatarManager>.Instance;
            var environmentManager = Singleton<EnvironmentManager>.Instance;

            yield return ScreenFade.Active.FadeOutCR(unloadFadeDuration, false);

            // Every loaded avatar except the one named "User" is unloaded.
            foreach (Avatars.Avatar avatar in avatarManager.LoadedAvatars)
            {
                if (avatar.name != "User")
                {
                    avatarManager.UnloadAvatar(avatar.name);
                }
            }

            // The unload is requested but not awaited, so the coroutine ends right after the
            // request.
            SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
        }

        private IEnumerator ShowErrorPopup(string localisationKey, string logMessage)
        {
            Debug.LogError(logMessage);
            var options = new SystemUIManager.PopupOptions
            {
                title = Localisation.GetText("ERROR_TITLE"),
                message = Localisation.GetText(localisationKey),
                button1 = Localisation.GetText("CONTINUE"),
                button2 = "",
                button3 = ""
            };
            // Yielding on ShowCR holds the calling download loop until the popup is done.
            yield return SystemUIManager.Instance.ShowCR(SystemUIManager.UIType.Error, options);
        }

        /// <summary>
        /// Must be set before the sequence runs: mode picks the branch, and the arrays hold the
        /// keys that are downloaded in array order.
        /// </summary>
        public class Config
        {
            public Mode mode;
            public string[] environments;
            public string[] avatars;
        }

        public enum Mode { Load, Unload }
    }
}
