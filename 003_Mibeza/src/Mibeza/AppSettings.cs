/*
 * Static hub for application-wide settings. Most flags and modes are read from ConfigManager on
 * each access, so they follow the config as soon as it changes. A separate PersistentData record
 * is serialised to JSON and kept in SecurePlayerPrefs: the Persistent accessor runs Load on first
 * use, and Save writes the current record back. Feature availability, usage mode, language and
 * pause state are also exposed here, and the pause flags live in plain static fields whose getters
 * gate each other.
 */
using System;
using UnityEngine;

using Mibeza;
using Mibeza.Utility;
using UnityEngine.Networking;
using Newtonsoft.Json;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Paroxe.PdfRenderer.Internal;
using UnityEngine.XR;

namespace Mibeza
{
    public static class AppSettings
    {
        /// <summary>
        /// Compared by the launcher with the stored prefs version; a mismatch wipes PlayerPrefs.
        /// </summary>
        public const int PrefsVersion = 2;
        /// <summary>
        /// Set once Load has run; guards the lazy load in Persistent and is checked by Save.
        /// </summary>
        static bool loaded = false;

        /// <summary>
        /// Per-device record serialised as one JSON string under the "json" key of
        /// SecurePlayerPrefs.
        /// </summary>
        public class PersistentData
        {
            public string[] content;
            public string accountID;
            public int sessionsRemaining;
            public int sessionsConsumedSinceLastProvision;
            public bool lowSessionWarning;
            public DateTime nextProvisioningTime;
            public DateTime lastProvisioningTime;
            public string logoPath;
            public bool dataConstentProvided;
            public bool dataConsent;
            public string userName;
            public string userEmail;
            public string userID;
            public TimeSpan UsageTimer;
            public DateTime NextResetTime;

            public string displayName = "";
            public string deviceSessionToken = "";
            public string appVersion = "";

            /// <summary>
            /// Field initialisers apply to a fresh record; when Load deserialises stored JSON,
            /// fields present in it replace these values.
            /// </summary>
            public DateTime activationTime = DateTime.Now;
            // When we retrieved the last config
            public DateTime lastConfigUpdate = DateTime.MinValue;

        }

        public class FeatureStatus
        {
            /// <summary>
            /// Raw voice state as last set; VoiceAvailable also requires the privacy setting and
            /// internet.
            /// </summary>
            private bool voice = true;

            public bool EyeTracking = false;
            public bool HandTracking = false;
            public bool VoiceAvailable
            {
                // Example: voice set true but no network reachability gives false, whatever the
                // stored flag.
                get => AppSettings.VoiceRecognitionAllowed && this.Internet && this.voice;
                set
                {
                    // Warns only when the value actually changes, so repeated sets of the same
                    // state stay quiet.
                    if (this.voice != value)
                    {
                        Debug.LogWarning($"Voice status changed to {value}");
                    }
                    this.voice = value;
                }
            }
            public bool Internet => Application.internetReachability != NetworkReachability.NotReachable;
            /// <summary>
            /// Fixed at false, which SetDefaultPersistentConfigs uses to turn keyboard navigation
            /// on by default.
            /// </summary>
            public bool VR => false;
            public bool Gyro => false;
        }

        public enum UsageMode
        {
            Personal,
            Shared1,
            Shared2
        }

        public enum Platforms
        {
            QUEST,
            FOCUS,
            RIFT,
            IOS,
            ANDROID,
            WINDOWS,
            PICO,
            STREAMING,
            MACOS,
            UNDEFINED = -1
        }

        public static OperationModes OperationMode
        {
            get
            {
                // The setter stores the value as camelCase text; Capitalise turns it back toward
                // the enum member name before parsing.
                string mode = ConfigManager.Get("operationMode", null, ConfigManager.Layer.Combined);

                if (string.IsNullOrEmpty(mode))
                    return OperationModes.Normal;

                // When parsing fails, TryParse leaves result at the enum's zero value, and that
                // value is returned.
                Enum.TryParse(TextUtils.Capitalise(mode), out OperationModes result);
                return result;
            }

            set
            {
                // Written to the volatile layer only; ClearLocalOperationMode removes that entry
                // again.
                ConfigManager.Set("operationMode", TextUtils.CamelCase(value.ToString()), ConfigManager.Layer.Volatile);
            }
        }

        public static void ClearLocalOperationMode()
        {
            ConfigManager.Unset("operationMode", ConfigManager.Layer.Volatile);
        }

        public static bool DemoMode
        {
            get
            {
                return AppSettings.OperationMode == OperationModes.Demo;
            }
        }

        public static bool KioskMode
        {
            get
            {
                return AppSettings.OperationMode == OperationModes.Kiosk;
            }
        }

        public static FeatureStatus Features = new FeatureStatus();

        public static PersistentData Persistent
        {
            get
            {
                // First access triggers Load, which also initialises SecurePlayerPrefs before
                // reading.
                if (!loaded) Load();
                return persistentData;
            }
        }

        public static bool SharedDevice
        {
            get
            {
                // Both shared modes count as shared devices.
                return GetUsageMode() != UsageMode.Personal;
            }
        }

        public static UsageMode GetUsageMode()
        {
            var mode = ConfigManager.Get("privacy/usageMode");

            switch (mode)
            {
                case "personal":
                    return UsageMode.Personal;
                case "shared1":
                    return UsageMode.Shared1;
                case "shared2":
                    return UsageMode.Shared2;
                // Missing or unrecognised values, including null, fall back to Personal after a
                // warning.
                default:
                    Debug.LogWarning($"Unknown usage mode '{mode}'");
                    return UsageMode.Personal;
            }
        }

        public static bool AnalyticsCollectionAllowed
        {
            get
            {
                return ConfigManager.GetBool("privacy/appAnalytics", false);
            }
        }

        public static bool VoiceRecognitionAllowed
        {
            get
            {
                return ConfigManager.GetBool("privacy/voiceRecognition", false);
            }
        }

        public static bool LearnerDataCollectionAllowed
        {
            get
            {
                return ConfigManager.GetBool("privacy/learnerDataCollection", false);
            }
        }

        public static bool CaptionsEnabled
        {
            get
            {
                return ConfigManager.GetBool("captionsEnabled", false);
            }
        }

        private static Color primaryColor = Color.white;
        private static Color secondaryColor = Color.white;

        private static PersistentData persistentData;

        public static bool offlineMode = false;
        public static bool avatarResizing = false;
        public static bool analyticsEnabled = true;
        public static Texture2D clientLogo = null;
        public static string PreUnitLanguageCode;

        public static string BuildVersion
        {
            get { return Application.productName + " v" + Application.version + " @" + BuildInfo.BUILD_TIME; }
        }

        public static bool AIEnabled
        {
            get
            {
                return ConfigManager.GetBool("privacy/AIEnabled", false);
            }
        }

        public static Platforms Platform
        {
            get
            {
                // Always reports WINDOWS regardless of the device.
                return Platforms.WINDOWS;
            }
        }

        public static Color PrimaryColor
        {
            get
            {
                return primaryColor;
            }
        }

        public static Color SecondaryColor
        {
            get
            {
                return secondaryColor;
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                string code = ConfigManager.Get("languageCode", null, ConfigManager.Layer.Combined);

                // With no configured code, the system language's code is used instead.
                if (!string.IsNullOrEmpty(code))
                    return code;
                else
                    return Locales.GetLanguageCode(Locales.GetSystemLanguage());
            }
        }

        /// <summary>
        /// Clears all secure prefs and the logo key, then replaces the in-memory record with a
        /// fresh one. loaded is left unchanged, so if Load has already run, Persistent returns this
        /// fresh record and does not reload.
        /// </summary>
        public static void Reset()
        {
            SecurePlayerPrefs.DeleteAll();
            PlayerPrefs.DeleteKey("logo");
            persistentData = new PersistentData();
        }

        public static void Save()
        {
            // Logs an error when no Load has run; the write below still goes ahead.
            if (!loaded)
            {
                Debug.LogError("Trying to save uninitialized prefs data");
            }

            string appDataString = JsonConvert.SerializeObject(persistentData);
            SecurePlayerPrefs.SetString("json", appDataString);
            SecurePlayerPrefs.Save();
        }

        private static void Load()
        {
            // Marked loaded before reading, so a failure below does not cause repeated load
            // attempts from Persistent.
            loaded = true;

            SecurePlayerPrefs.Initialize("YOUR_PREFS_ENCRYPTION_KEY", "YOUR_PREFS_ENCRYPTION_SALT");

            // Starts from a fresh record, so a missing or empty stored string leaves defaults in
            // place.
            persistentData = new PersistentData();

            string appDataString = SecurePlayerPrefs.GetString("json");

            if (appDataString != null && appDataString != "")
            {
                persistentData = JsonConvert.DeserializeObject<PersistentData>(appDataString);
            }
        }

        private static bool softPauseAllowed = false;
        private static bool softPaused = false;
        private static bool hardPauseAllowed = false;
        private static bool hardPaused = false;
        public static bool canCancelHardPause = true;

        /// <summary>
        /// Soft pausing is offered only while allowed and not already soft paused.
        /// </summary>
        public static bool SoftPauseAllowed
        {
            get { return softPauseAllowed && !SoftPaused; }
            set { softPauseAllowed = value; }
        }
        public static bool SoftPaused
        {
            get { return softPaused; }
            set { softPaused = value; }
        }

        /// <summary>
        /// Hard pausing additionally requires that no soft pause is active, so an active soft pause
        /// blocks offering a hard pause.
        /// </summary>
        public static bool HardPauseAllowed
        {
            get { return hardPauseAllowed && !HardPaused && !SoftPaused; }
            set { hardPauseAllowed = value; }
        }
        public static bool HardPaused
        {
            get { return hardPaused; }
            set { hardPaused = value; }
        }
        public static bool appIsLaunching = true;

        public static bool disableBoundChecks = false;

        public const float AngleViewDown = 7f;
    }
}
