/*
 * Boots the application from a scene singleton. Awake picks the deployment option and resets
 * PlayerPrefs when their version or deployment differs. It then writes deployment values to the
 * static config layer, seeds persistent defaults, and loads persistent config and the user
 * profile. Start applies accessibility settings and hands control to the step sequencer with the
 * deployment's launch graph. Static console commands restart the app, reloading the first scene or
 * quitting when launched with intent parameters.
 */
using System;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using CommandTerminal;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace Mibeza
{
    [SelectionBase]
    public class ApplicationLauncher : Mibeza.Utility.Singleton<ApplicationLauncher>
    {
        /// <summary>
        /// Selectable deployment configurations; the one whose id matches
        /// currentDeploymentOptionsID drives config and the launch graph.
        /// </summary>
        public DeploymentOptions[] deploymentOptions;
        /// <summary>
        /// Empty means none chosen; the DeploymentOptions getter then adopts the first entry's id.
        /// </summary>
        private string currentDeploymentOptionsID = "";

        public BSNodeGraph launchGraph { get { return DeploymentOptions.launchGraph; } }

        [HeaderAttribute("Quick Launch Settings - Editor ONLY")]
        public bool quickLaunchUnit;
        [SerializeField] private string userAvatar;
        public string startNodeID;
        [SerializeField] private bool enableAllContentInEditor = false;
        [SerializeField] private string languageCode = "en";
        public UnityEngine.Audio.AudioMixer audioMixer;
        public bool skipOnboarding = false;
        [TooltipAttribute("key value pairs for the config manager. Only works in editor")]
        [SerializeField, TextArea][FormerlySerializedAs("initConfig")] private string initConfigJSON;

        private UserProfile userProfile;

        /// <summary>
        /// True only until the first Awake completes. Being static, it survives the scene reload in
        /// RestartApp, so the shared-device logout applies only on a cold start.
        /// </summary>
        static bool firstAppStart = true;

        public bool QuickLaunch
        {
            get
            {
                return quickLaunchUnit;
            }
        }

        public DeploymentOptions DeploymentOptions
        {
            get
            {
                // Picks the first option when the command line set no id; with an empty array the
                // id stays empty.
                if (currentDeploymentOptionsID == "" && deploymentOptions.Length > 0)
                {
                    currentDeploymentOptionsID = deploymentOptions[0].id;
                }
                // Returns null when no option has the chosen id, e.g. a mistyped command-line
                // value.
                return System.Array.Find(deploymentOptions, (DeploymentOptions x) => { return x.id == currentDeploymentOptionsID; });
            }
        }

        void ResetMibezaGoSettings()
        {
            AppSettings.Persistent.content = new string[] { "*" };
            AppSettings.Save();
        }

        const string PrefsVersionKey = "prefsVersion";
        const string DeploymentOptionsName = "deploymentOptionName";

        void CheckPrefsVersion()
        {
            // A missing key reads as version 1, so installs without the version key are treated as
            // version 1.
            int prefsVersion = PlayerPrefs.GetInt(PrefsVersionKey, 1);
            string prefsDeploymentOptionsID = PlayerPrefs.GetString(DeploymentOptionsName, "");

            // Version 1 prefs with an existing account id flag a volatile upgrade attempt before
            // the wipe below.
            if (prefsVersion == 1 && !string.IsNullOrEmpty(AppSettings.Persistent.accountID))
            {
                Debug.Log("Attempting upgrade from current prefs version = " + prefsVersion);
                ConfigManager.SetBool("tryUpgrade", true, ConfigManager.Layer.Volatile);
            }

            // Example: stored version 1 against PrefsVersion 2, or a stored deployment id that
            // differs from the current one, wipes all PlayerPrefs and rewrites both keys.
            if (prefsVersion != AppSettings.PrefsVersion || prefsDeploymentOptionsID != currentDeploymentOptionsID)
            {
                Debug.Log(string.Format("current old prefs v{0} and deploymentOptions {1} does not match {2} and {3} - so resetting",
                    prefsVersion, prefsDeploymentOptionsID, AppSettings.PrefsVersion, currentDeploymentOptionsID));

                // DeleteAll removes the version and deployment keys too, so they are written again
                // right after.
                PlayerPrefs.DeleteAll();

                PlayerPrefs.SetInt(PrefsVersionKey, AppSettings.PrefsVersion);
                PlayerPrefs.SetString(DeploymentOptionsName, currentDeploymentOptionsID);
                PlayerPrefs.Save();
            }
        }

        public static void RestartApp()
        {
            ContentTracker.ResetSelections();
            ScreenFade.Active.Amount = 1;

            // Apps started with intent launch parameters quit instead of reloading scene 0.
            if (IntentLaunchManager.Instance.HasLaunchParameters)
                ApplicationExtensions.Quit();
            else
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }

        void SetDeploymentOptionFromCmdLine()
        {
            var parm = "deploymentOption=";

            // Scans every argument, and if several match, the last one wins. Example:
            // "deploymentOption=demo" yields "demo".
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith(parm))
                {
                    currentDeploymentOptionsID = arg.Substring(parm.Length, arg.Length - parm.Length);
                }
            }
        }

        void Awake()
        {
            Application.targetFrameRate = 60;
            // Order matters: the deployment id must be known before CheckPrefsVersion compares it
            // and before DeploymentOptions writes to config.
            SetDeploymentOptionFromCmdLine();
            CheckPrefsVersion();

            AppSettings.appIsLaunching = true;

            var profileManager = UserProfileManager.Instance;

            Addressables.InitializeAsync();

            DeploymentOptions.WriteToConfig(ConfigManager.Layer.Static);
            SetDefaultPersistentConfigs();

            //
            // NOTE: anything which relies on values in persistent config must go after this point
            //
            ConfigManager.LoadPersistent();

            SetupReporting();

            BSLogger.Log("User launched application on " + SystemInfo.deviceModel + " " + AppSettings.Platform.ToString() + " with language " + AppSettings.CurrentLanguageCode, BSLogger.LogClassification.Step);

            // The profile is loaded before ShouldLogOutOnStart, which reads its user type.
            profileManager.LoadFromDevice();

            if (ShouldLogOutOnStart())
                profileManager.Reset();

            // Cleared after the logout check, so later Awakes in the same process skip the
            // first-start rule.
            firstAppStart = false;
        }

        private static bool ShouldLogOutOnStart()
        {
            // Logs out guests, Shared2 devices on every start, and any shared device on the first
            // start of the process.
            return UserProfileManager.Instance.userProfile.userType == UserProfile.UserType.Guest ||
                AppSettings.GetUsageMode() == AppSettings.UsageMode.Shared2 ||
                (AppSettings.SharedDevice && firstAppStart);
        }

        private void SetDefaultPersistentConfigs()
        {
            bool overrideExisting = true;

            // Keyboard navigation defaults on because Features.VR is always false.
            ConfigManager.SetBool("keyboardNavigation", !AppSettings.Features.VR, ConfigManager.Layer.Persistent, overrideExisting);
            ConfigManager.SetBool("mobility/headMovement", true, ConfigManager.Layer.Persistent, overrideExisting);
            ConfigManager.SetBool("mobility/handMovement", true, ConfigManager.Layer.Persistent, overrideExisting);
            ConfigManager.SetBool("photosensitivity", false, ConfigManager.Layer.Persistent, overrideExisting);
            ConfigManager.SetBool("timeBasedAlternative", false, ConfigManager.Layer.Persistent, overrideExisting);
            ConfigManager.SetBool("voiceAlternativeInput", false, ConfigManager.Layer.Persistent, overrideExisting);
        }

        private void ToggleAccessibilityFeatures()
        {
            // Each accessibility feature is driven from its config flag and defaults to off when
            // the flag is absent. The magnifier toggle is skipped when no Magnifier exists in the
            // scene.
            InputSystem.ToggleKeyboardControls(ConfigManager.GetBool("keyboardNavigation", false));
            SpeechButtonController.ToggleSpeechControl?.Invoke(ConfigManager.GetBool("speechControl", false));
            FindObjectOfType<Magnifier>()?.ToggleMagnifier(ConfigManager.GetBool("magnifier", false));

            if (ConfigManager.GetBool("screenReader", false))
                ScreenReaderAssetsHandler.DownloadScreenReaderAssets_Async(AudioController.Instance.appScreenReaderBank);

            TransitionManager.UpdatePelnetroTransition();
        }

        private void SetupReporting()
        {
            ReportingManager.RegisterHandler(new FENRATRAReporting());
        }

        // Start is called before the first frame update
        void Start()
        {
            // For each acessibility audio control, get and set volume
            AccessibilityAudioControls[] controls = FindObjectsOfType<AccessibilityAudioControls>(true);
            // Includes inactive objects, since FindObjectsOfType is called with true.
            foreach (AccessibilityAudioControls control in controls)
            {
                control.GetAndSetVolume();
            }

            if (enableAllContentInEditor)
                EnableAllContent(null);

            if (skipOnboarding)
                SkipOnboarding();

            quickLaunchUnit = false;
            if (quickLaunchUnit)
                QuickLaunchUnit();
            else
            {
                // Language is applied before the launch graph plays, so the graph starts under the
                // chosen language.
                Localisation.SetLanguage(AppSettings.CurrentLanguageCode);
                StepSequencer.Instance.ClearStackAndPlay(launchGraph, "");
            }

            ToggleAccessibilityFeatures();

            // Registered at runtime, with zero as both the minimum and maximum argument count.
            Terminal.Shell.AddCommand("ENABLEALLCONTENT", EnableAllContent, 0, 0, "Enable All content in the experience");
        }

        async void QuickLaunchUnit()
        {
            Debug.LogError("Tried to quick launch a unit outside the Editor");
        }

        private void EnableAllContent(CommandArg[] args)
        {
        }

        [RegisterCommand(Help = "Restart the app without quiting the editor!", MinArgCount = 0, MaxArgCount = 0)]
        public static void CommandRestart(CommandArg[] args)
        {
            RestartApp();
        }

        [RegisterCommand(Help = "Reset everything and reboot")]
        public static void CommandResetAll(CommandArg[] args)
        {
            // Both stores are cleared before the restart, so the fresh scene starts from defaults.
            ConfigManager.HardReset();
            AppSettings.Reset();
            RestartApp();
        }

        private void SkipOnboarding()
        {
            // Only sets the current avatar from the serialized field.
            UserProfileManager.Instance.userProfile.currentAvatar = userAvatar;
        }
    }
}
