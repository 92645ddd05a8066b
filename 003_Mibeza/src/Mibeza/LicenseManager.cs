/*
 * Handles device licensing against a remote licensing service, plus the guest and shared-device
 * timeouts. Coroutines such as RedeemCode_CR, CreateGuestUser_CR, AppLoginIntegratorStore,
 * PostDeviceProvisionRequest_CR and GetDeviceSettings_CR send REST requests. Each then waits on a
 * local flag that the promise callbacks set, and reports the outcome through Status, which callers
 * read after the coroutine ends. Login replies go through OnAppLoginResponse, which stores the
 * account and device session token, builds the user profile according to the reply type, and
 * raises flags so that the next provisioning and settings checks contact the server. Provisioning
 * counters live in AppSettings.Persistent and are shared by ConsumeSessionToken, ProvisioningValid
 * and ShouldCheckInToServer, while Update and headset presence events drive the timeout popups
 * that log out and restart the app.
 */
using Mibeza.Utility;
using I2.Loc;
using Proyecto26;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Content;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Mibeza.VR;

namespace Mibeza
{
    /// <summary>
    /// The LicenseManager deals with registering the device, and then requesting users and sessions. The concept previously was that
    /// users would use tokens while in standalone mode and receive new tokens when network was available. But now the IntegratorStore route
    /// isn't really allowing tokens to be used and instead needs an online connection.
    /// </summary>
    public class LicenseManager : Singleton<LicenseManager>
    {
        /// <summary>
        /// When set, ConsumeSessionToken refuses every token and NumSessionsLeftBeforeProvisioning
        /// always reports 1.
        /// </summary>
        [SerializeField, Header("Debug Only")]
        bool skipLicensing;
        /// <summary>
        /// Checked only in Awake, where it wipes profile, settings, config and logo through Reset
        /// before anything else runs.
        /// </summary>
        [SerializeField]
        bool forceReactivate;
        /// <summary>
        /// Set to true after every handled login reply, which makes ShouldCheckInToServer return
        /// true even when provisioning is still valid.
        /// </summary>
        [SerializeField]
        bool forceReprovision;
        [SerializeField] string accountID;

        /// <summary>
        /// Result of the last licensing operation; every coroutine below writes one of these into
        /// Status, and callers inspect it after the coroutine finishes.
        /// </summary>
        public enum ErrorCodes
        {
            OK,
            DeviceUnregistered,
            CodeNotAccepted,
            Unknown,
            Connection,
            AccountExpired,
            SessionsExceeded,
            UsersExceeded,
            UserInvalid,
            NoClassAccess
        }

        /// <summary>
        /// Limits are in seconds: 7200 for a guest's total sign-in time and 1200 for time with the
        /// headset off. UpdateFromConfig can replace both.
        /// </summary>
        const float DefaultMaxGuestLoginTime = 2 * 60 * 60; // 2 hours
        const float DefaultMaxInactivityTime = 20 * 60;  // 20 minutes
        float maxGuestLoginTime = DefaultMaxGuestLoginTime;
        float maxInactivityTime = DefaultMaxInactivityTime;

        /// <summary>
        /// Raised by a login reply or by a provisioning reply that asks for it;
        /// IsDeviceSettingsUpdateRequired then returns true.
        /// </summary>
        bool configRequiresUpdate;
        bool paused = false;

        // Shows a low tokens warning to the user
        [FormerlySerializedAs("receivedLowSessionWarningFromServer")]  // GUIDS retained
        public bool lowSessionWarning = false;

        /// <summary>
        /// The setter is private, but SetStatus lets other classes overwrite it, for example to
        /// clear an error before retrying.
        /// </summary>
        public ErrorCodes Status { get; private set; }
        /// <summary>
        /// Static, so it outlives this instance; a class login reply replaces it with a new object
        /// each time.
        /// </summary>
        public static ClassSettings classSettings = null;

        /// <summary>
        /// Stops HandleGuestLoginTimer from raising another popup every frame once one is open;
        /// LogoutAfterTimeout clears it.
        /// </summary>
        bool timedOut = false; // Use to always open only one timeout popup

        // Use to prevent UI getting updated before pre-join completes
        public bool classPreJoinComplete = false;

        /// <summary>
        /// Exposes the private Status setter to other classes.
        /// </summary>
        public void SetStatus(ErrorCodes errorCode)
        {
            Status = errorCode;
        }

        /// <summary>
        /// Holds the last activation code passed to RedeemCode_CR.
        /// </summary>
        public string code = "";

        /// <summary>
        ///  Ugly, but checks for guest login idle time out here.
        /// </summary>
        public void Update()
        {
            // Runs every frame, so the guest check below must stay cheap and return early in the
            // common cases.
            HandleGuestLoginTimer();
        }

        /// <summary>
        /// Shows the guest timeout popup straight away, without checking the user type or the
        /// timedOut flag.
        /// </summary>
        public void TriggerGuestTimeOut()
        {
            ShowTimeOutWarningAndReset();
        }

        /// <summary>
        /// The checks run in a fixed order: a profile must exist, it must be a guest, no popup may
        /// be open, and the sign-in age must have reached the limit. For example, with the default
        /// limit of 7200 seconds, a guest signed in for 7199 seconds passes, while one signed in
        /// for 7200 seconds triggers the popup once.
        /// </summary>
        void HandleGuestLoginTimer()
        {
            if (UserProfileManager.Instance?.userProfile == null)
            {
                return;
            }
            UserProfile profile = UserProfileManager.Instance.userProfile;
            if (profile.userType != UserProfile.UserType.Guest)
            {
                return;
            }
            if (timedOut)
            {
                return;
            }
            if (profile.TimeSinceSignIn.TotalSeconds < maxGuestLoginTime)
            {
                return;
            }
            // Set before the popup is shown so that the following frames return early at the
            // timedOut check.
            timedOut = true;
            ShowTimeOutWarningAndReset();
        }

        /// <summary>
        /// The popup has a single OK button, and any press leads to LogoutAfterTimeout; the 0
        /// argument and the trailing null and false are passed to SystemUIManager as is.
        /// </summary>
        void ShowTimeOutWarningAndReset()
        {
            SystemUIManager.PopupOptions options = new SystemUIManager.PopupOptions(
                        title: "", // Not localised until text is translated as well
                        message: Localisation.GetText("dialog/resetOnTimeoutGuest/text"), // Content requesting translation
                        button1: Localisation.GetText("OK"),
                        button2: "",
                        button3: ""
                    );

            SystemUIManager.Show(SystemUIManager.UIType.Standard, options, 0, (int buttonPressed) => LogoutAfterTimeout(), null, false);
        }

        /// <summary>
        /// Clears timedOut first, then resets the profile and signs out of reporting. It then
        /// unloads the current session and restarts the app, so nothing of the guest's session
        /// survives.
        /// </summary>
        private void LogoutAfterTimeout()
        {
            timedOut = false;
            UserProfileManager.Instance.Reset();
            // if IntegratorStore, this event causes us to auto-relogin, and OnUserPresenceChange may be called, causing a second call to Reset, which will cause a login wall. This is a workaround for that.
            ReportingManager.Handler?.SignOut();
            ScenarioManager.Instance.UnloadCurrentSession();
            ApplicationLauncher.RestartApp();
        }

        // For testing, at some point we will need to manage the consequences of doing this before a session.
        public void TestSharedDeviceTimeout()
        {
            // Sets the inactivity limit to 0 so that any headset-off time counts as a timeout. The
            // zero stays in force until the next config change calls UpdateFromConfig.
            maxInactivityTime = 0;
            OnUserPresenceChange(true);
        }

        /// <summary>
        /// Runs on headset presence events that Start subscribes to. Only a change to "present" is
        /// looked at, and then the time since the user last had the headset on is compared against
        /// maxInactivityTime.
        /// </summary>
        void OnUserPresenceChange(bool state)
        {
            if (!state)
            {
                return;
            }// Only look at the snap to on changes
            if (AppSettings.appIsLaunching)
            {
                return;
            }  // Calibration messes about with headset presence

            PlayerRigManager rigController = PlayerRigManager.Instance;
            if (!rigController)
            {
                return;
            }

            // Read before the profile check; the value is in seconds, like maxInactivityTime.
            double inactivityTime = rigController.TimeSinceLastUserPresence.TotalSeconds; // How long ago they last put on the headset
            UserProfile profile = UserProfileManager.Instance.userProfile;
            if (profile == null)
            {
                return;
            }

            // Guest sessions take priority over the shared-device rule. A guest who was away for
            // at least the limit gets a forced logout with only an OK button, and the method
            // returns so the shared-device popup never shows as well.
            if (profile.userType == UserProfile.UserType.Guest && inactivityTime >= maxInactivityTime)
            {
                timedOut = true;
                SystemUIManager.PopupOptions options = new SystemUIManager.PopupOptions(
                    title: "", // Not localised until text is translated as well
                    message: Localisation.GetText("dialog/resetOnInactivityGuest/text"), // Content requesting translation
                    button1: Localisation.GetText("OK"),
                    button2: "",
                    button3: ""
                );

                SystemUIManager.Show(SystemUIManager.UIType.Standard, options, 0, (int buttonPressed) => LogoutAfterTimeout(), null, false);

                return;
            }
            // Applies to any non-guest user on a shared device. With the default 1200-second
            // limit, an absence of 1500 seconds raises the popup, while 600 seconds does nothing.
            if (AppSettings.SharedDevice && inactivityTime >= maxInactivityTime)
            {
                // Inactivity timeout. Popup window; close button and ok button restart. Resume button just closes.
                timedOut = true;
                SystemUIManager.PopupOptions options = new SystemUIManager.PopupOptions(
                        title: "", // Not localised until text is translated as well
                        message: Localisation.GetText("dialog/resetOnInactivityOption/text"), // Content requesting translation
                        button1: Localisation.GetText("dialog/resetOnInactivityOption/restartButton"),
                        button2: Localisation.GetText("dialog/resetOnInactivityOption/resumeButton"),
                        button3: ""
                    );

                SystemUIManager.Show(SystemUIManager.UIType.Standard, options, 0, (int buttonPressed) =>
                                {
                                    // Index 0 is the restart button and logs out; the resume
                                    // button and any other index only close the popup.
                                    if (buttonPressed == 0)
                                    {// ok - logout
                                        LogoutAfterTimeout();
                                    }
                                }, null, false
                            );
            }
        }




        /// <summary>
        /// Android can store android focus changes or task switching and restart the app without warning. This catches that event where we can
        /// </summary>
        /// <param name="pause"></param>
        public void OnApplicationPause(bool pause)
        {
            // Records the pause state Unity reports; nothing else in this class reads it.
            paused = pause;
        }

        public void Start()
        {
            // Config values are applied once now, then again on every config change, so the
            // timeout limits follow the server config.
            UpdateFromConfig();
            ConfigManager.OnChange += UpdateFromConfig;

            // Assumes PlayerRigManager.Instance already exists at Start; without this subscription
            // the inactivity popups never appear.
            PlayerRigManager.Instance.OnUserPresenceChange += OnUserPresenceChange;

            // A guest profile left over from a previous run is cleared at startup, so guests never
            // resume across launches.
            SignOutGuestUsers();
        }

        /// <summary>
        /// Does nothing when there is no profile manager, no profile, or the current user is not a
        /// guest.
        /// </summary>
        static void SignOutGuestUsers()
        {
            UserProfile profile = UserProfileManager.Instance?.userProfile;
            if (profile == null)
            {
                return;
            }
            if (profile.userType != UserProfile.UserType.Guest)
            {
                return;
            }
            UserProfileManager.Instance.Reset();
            // if IntegratorStore, this event causes us to auto-relogin, and OnUserPresenceChange may be called, causing a second call to Reset, which will cause a login wall. This is a workaround for that.
            ReportingManager.Handler?.SignOut();
        }

        /// <summary>
        /// A missing config key falls back to the matching default, so the limits never stay at a
        /// value from a removed key.
        /// </summary>
        private void UpdateFromConfig()
        {
            maxGuestLoginTime = ConfigManager.GetNumber("maxGuestLoginTime", DefaultMaxGuestLoginTime);
            maxInactivityTime = ConfigManager.GetNumber("maxInactivityTime", DefaultMaxInactivityTime);
        }

        /// <summary>
        /// Runs before Start, so a forced reactivation clears the config before UpdateFromConfig
        /// reads it.
        /// </summary>
        public void Awake()
        {
            if (forceReactivate)
            {
                Reset();
            }
        }

        /// <summary>
        /// Wipes the user profile, app settings and all config layers, then saves the emptied
        /// persistent config so the wipe survives a restart. It also deletes the logo that
        /// OnGetDeviceSettingsResponse stores in PlayerPrefs.
        /// </summary>
        public void Reset()
        {
            UserProfileManager.Instance.Reset();
            AppSettings.Reset();
            ConfigManager.HardReset();

            // Seems safest to ensure we forget this
            ConfigManager.SavePersistent();
            PlayerPrefs.DeleteKey("logo");
        }
        /// <summary>
        /// True while no device session token is stored, meaning neither a login reply nor a
        /// provisioning reply has set one yet.
        /// </summary>
        public bool DeviceRequiresRegistration
        {
            get { return string.IsNullOrEmpty(AppSettings.Persistent.deviceSessionToken); }
        }

        /// <summary>
        /// Looks up which licensing endpoint and API key serve a region. It asks the Global service
        /// and leaves Status at OK on success or CodeNotAccepted on failure, which RedeemCode_CR
        /// checks before going on.
        /// </summary>
        public IEnumerator GetRegionData_CR(string regionCode)
        {
            Status = ErrorCodes.OK;

            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Global, GetRegionDataRequest.Url(regionCode))
            };
            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Global) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
            }
            ;

            // Post, and wait for a response.
            bool complete = false;

            // The request runs asynchronously; the flag set in both callbacks is what ends the
            // WaitUntil below, so each path must set it.
            RestClient.Get<GetRegionData>(request)
                .Then(response =>
                {
                    // On success the region, endpoint and key are written to the persistent config
                    // layer, so they survive restarts.
                    ConfigManager.Set("RegionCode", regionCode, ConfigManager.Layer.Persistent);
                    ConfigManager.Set("Licensing/endpoint", response.url, ConfigManager.Layer.Persistent);
                    ConfigManager.Set("Licensing/apikey", response.apikey, ConfigManager.Layer.Persistent);

                    complete = true;
                })
                .Catch(ex =>
                {
                    complete = true;
                    Debug.LogWarning("Failed retrieving region data: " + ex.Message + " => " + (ex as RequestException)?.Response);
                    // On failure the three keys are removed, so a region that was looked up
                    // earlier cannot remain half in place.
                    Status = ErrorCodes.CodeNotAccepted;

                	ConfigManager.Unset("RegionCode", ConfigManager.Layer.Persistent);
                    ConfigManager.Unset("Licensing/endpoint", ConfigManager.Layer.Persistent);
                    ConfigManager.Unset("Licensing/apikey", ConfigManager.Layer.Persistent);
                });

            // Wait until the contact with the server completes
            yield return new WaitUntil(() => complete);
        }

        /// <summary>
        /// Activates the device with a code typed by the user. It fails fast with Connection when
        /// the Internet feature is off, resolves the region, then posts the code with the hardware
        /// ID and platform, and hands the reply to OnAppLoginResponse.
        /// </summary>
        public IEnumerator RedeemCode_CR(string code)
        {
            this.code = code;

            Status = ErrorCodes.OK;

            if (!AppSettings.Features.Internet)
            {
                Status = ErrorCodes.Connection;
                yield break;
            }

            // The first character of the code is the region code, so the code must be at least one
            // character long; for example, "E12345" gives region "E".
            string region = code.Substring(0, 1);

            // Deployments whose id contains "localhost" skip the region lookup and use whatever
            // licensing endpoint is already configured.
            if (!ApplicationLauncher.Instance.DeploymentOptions.id.Contains("localhost"))
            {
                yield return GetRegionData_CR(region);
            }

            if (Status != ErrorCodes.OK)
            {
                yield break;
            }

            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, AppLoginWithCodeRequest.Url())
            };
            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
            }
            ;

            // Post, and wait for a response.
            AppLoginWithCodeRequest post = new AppLoginWithCodeRequest()
            {
                code = code,
                uniqueHardwareID = SystemInfo.deviceUniqueIdentifier,
                deviceType = AppSettings.Platform.ToString()
            };

            request.Body = post;
            bool complete = false;

            RestClient.Post<AppLoginResponse>(request)
                .Then(response =>
                {
                    // The flag is set only from OnAppLoginResponse's completion callback, so the
                    // coroutine keeps waiting until the profile work for the reply type is done.
                    OnAppLoginResponse(response, () => { complete = true; });
                })
                .Catch(ex =>
                {
                    complete = true;
                    Debug.LogWarning("Activation Code failed: " + ex.Message + " => " + (ex as RequestException)?.Response);
                    // Any failure whose message contains "403" is treated as an unregistered
                    // device; every other failure, including server errors, is reported as
                    // Connection.
                    Status = ex.Message.Contains("403") ? ErrorCodes.DeviceUnregistered : ErrorCodes.Connection;
                });

            // Wait until the contact with the server completes
            yield return new WaitUntil(() => complete);
        }

        /// <summary>
        /// Asks the licensing service for a guest user on the account stored in AppSettings. Status
        /// is not reset at the start, so it only becomes OK on success.
        /// </summary>
        public IEnumerator CreateGuestUser_CR()
        {
            if (!AppSettings.Features.Internet)
            {
                Status = ErrorCodes.Connection;
                yield break;
            }
            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, CreateGuestUserRequest.Url())
            };
            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION } };

            // Post, and wait for a response.
            CreateGuestUserRequest post = new CreateGuestUserRequest()
            {
                uniqueHardwareID = SystemInfo.deviceUniqueIdentifier,
                deviceType = AppSettings.Platform.ToString(),
                account = AppSettings.Persistent.accountID
            };

            request.Body = post;
            bool complete = false;

            RestClient.Post<CreateGuestUserResponse>(request)
                .Then(response =>
                {
                    // The previous profile is dropped before the guest profile is built, and the
                    // reply's content list sets what the guest may open.
                    UserProfileManager.Instance.Reset();
                    UserProfileManager.Instance.CreateGuestUserProfile(response.user, response.userName);
                    AppSettings.ClearLocalOperationMode();
                    UserProfileManager.Instance.userProfile.userSessionConfig.SetAvailableContent(response.content);
                    Status = ErrorCodes.OK;
                    complete = true;
                })
                .Catch(ex =>
                {
                    complete = true;
                    Debug.LogWarning("Create Guest User failed: " + ex.Message + " => " + (ex as RequestException)?.Response);
                    Status = ex.Message.Contains("403") ? ErrorCodes.DeviceUnregistered : ErrorCodes.Connection;
                });

            // Wait until the contact with the server completes
            yield return new WaitUntil(() => complete);
        }

        /// <summary>
        /// Logs in with a store key and the module to launch. Unlike RedeemCode_CR, it has no
        /// Internet check and no region lookup, and any request failure is reported as
        /// CodeNotAccepted.
        /// </summary>
        public IEnumerator AppLoginIntegratorStore(string storeKey, string launchModule)
        {
            bool completed = false;

            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, AppLoginWithStoreKey.Url())
            };
            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION } };

            // Post, and wait for a response.
            AppLoginWithStoreKey post = new AppLoginWithStoreKey()
            {
                storeKey = storeKey,
                uniqueHardwareID = SystemInfo.deviceUniqueIdentifier,
                deviceType = AppSettings.Platform.ToString(),
                module = launchModule
            };

            request.Body = post;

            // The coroutine ends only once completed is set, either by OnAppLoginResponse's
            // callback or by the failure path.
            RestClient.Post<AppLoginResponse>(request)
                .Then(response =>
                {
                    // Set first, so a reply of an unknown type leaves CodeNotAccepted; the wait ends
                    // when the login has been applied.
                    Status = ErrorCodes.OK;
                    OnAppLoginResponse(response, () => { completed = true; });
                })
                .Catch(ex =>
                {
                    completed = true;
                    Debug.LogError("applogin-integrator-storekey failed: " + ex.Message + " => " + (ex as RequestException)?.Response);
                    Status = ErrorCodes.CodeNotAccepted;
                });

            yield return new WaitUntil(() => completed);

            // Logged whenever the wait ends, whatever Status now holds.
            Debug.Log("AppLoginIntegratorStore completed successfully");
        }

        /// <summary>
        /// Shared by all login routes. It is async void, so callers learn that it has finished only
        /// through onComplete, and code after an await runs on later frames.
        /// </summary>
        private async void OnAppLoginResponse(AppLoginResponse response, System.Action onComplete)
        {
            UserProfileManager userProfileManager = UserProfileManager.Instance;
            if (userProfileManager == null)
            {
                Debug.LogError("userProfileManager is null");
                return;
            }

            // If we're a shared device, we don't want to keep the previous user login info
            if (AppSettings.SharedDevice)
            {
                // On a shared device the previous user is dropped before the new login is applied.
                userProfileManager.Reset();
            }

            // Account and device session token are saved before the switch, so
            // DeviceRequiresRegistration turns false even if the reply type turns out to be
            // unknown.
            AppSettings.Persistent.accountID = response.account;
            AppSettings.Persistent.deviceSessionToken = response.sessionToken;

            AppSettings.Save();
            ReportingManager.Handler.SignIn(response.user, "", response.sessionToken, (IReporting.ResultCode c) => { Debug.Log("Logged in"); });

            // If server didn't tell us this is an offline operation mode, then
            // make sure we don't one persisted in local storage
            AppSettings.ClearLocalOperationMode();

            // Both flags force the next ShouldCheckInToServer and IsDeviceSettingsUpdateRequired
            // checks to return true, so provisioning and settings are fetched after every login.
            forceReprovision = true;
            configRequiresUpdate = true;
            // The module list is taken from the first field that is set: moduleSelection, then
            // modules, then the raw content string. For example, a moduleSelection of ["a","b"]
            // becomes "a,b" and the other two fields are ignored.
            string modules = response.moduleSelection != null ? string.Join(",", response.moduleSelection.ToArray()) : response.modules != null ? string.Join(",", response.modules.ToArray()) : response.content;

            if (!string.IsNullOrEmpty(response.config))
            {
                // Config sent with the login goes into the volatile layer only, so it is not saved
                // by SavePersistent.
                ConfigManager.FromJson(ConfigManager.Layer.Volatile, response.config);
            }

            // Track for reporting
            switch (response.type)
            {
                // Class details are stored first, then the method polls about every millisecond
                // until classPreJoinComplete becomes true. Because that is a public field, the
                // wait ends only when some other code sets it.
                case "preJoinClass":
                    classPreJoinComplete = false;
                    classSettings = new ClassSettings();
                    ContentTracker.ClassID = response.@class;
                    classSettings.classID = response.@class;
                    classSettings.classModuleContent = response.content;
                    classSettings.className = response.name;
                    ClassAPICallHandler.HandlePreJoinClass();
                    while (!classPreJoinComplete)
                    {
                        await Task.Delay(1);
                    }
                    // Released before the content mode switches; the waiting coroutine only
                    // resumes on a later frame, so SetContentMode has run by then.
                    onComplete?.Invoke();
                    ContentTracker.SetContentMode(ContentTracker.Mode.Class);
                    break;
                // Unlike pre-join, onComplete fires from HandleEnrolledUserProfile's callback once
                // the enrolled profile has loaded.
                case "joinClass":
                    classSettings = new ClassSettings();
                    ContentTracker.ClassID = response.@class;
                    classSettings.classID = response.@class;
                    classSettings.classModuleContent = response.content;
                    classSettings.className = response.name;
                    HandleEnrolledUserProfile(response, onComplete, userProfileManager, modules);
                    ContentTracker.SetContentMode(ContentTracker.Mode.Class);
                    break;
                case "userLogin":
                    HandleEnrolledUserProfile(response, onComplete, userProfileManager, modules);
                    ContentTracker.SetContentMode(ContentTracker.Mode.SelfServe);
                    break;
                // A device-only registration gets an anonymous profile with the reply's modules
                // and blank class data. Setting the next provisioning time to now and the sessions
                // left to 0 makes ProvisioningValid false, so the device must provision before it
                // can use any session.
                case "registerDevice":
                    userProfileManager.Reset();
                    userProfileManager.CreateAnonUserProfile();
                    UserProfile profile = userProfileManager.userProfile;
                    profile.userSessionConfig.SetAvailableContent(modules);
                    profile.userSessionConfig.classLearnerId = "";
                    profile.userSessionConfig.className = "";
                    profile.userSessionConfig.dataSharing = default;
                    userProfileManager.Save(false);

                    AppSettings.Persistent.nextProvisioningTime = System.DateTime.Now;
                    AppSettings.Persistent.sessionsRemaining = 0;

                    onComplete?.Invoke();
                    ContentTracker.SetContentMode(ContentTracker.Mode.SelfServe);
                    break;
                default:
                    // Any reply type not handled above ends with CodeNotAccepted, while the
                    // account and token saved earlier stay in place.
                    Status = ErrorCodes.CodeNotAccepted;
                    Debug.LogError("Unknown response type: " + response.type);
                    onComplete?.Invoke();
                    break;
            }
            // The language is changed only when the server sends a locale; an empty locale leaves
            // the current language as it is.
            if (!string.IsNullOrEmpty(response.locale))
            {
                ConfigManager.Set("languageCode", response.locale, ConfigManager.Layer.Volatile);
                LocalizationManager.CurrentLanguageCode = AppSettings.CurrentLanguageCode;
            }

            // Runs for every reply type once the switch has run, including unknown types.
            DashboardReporter.SetUserMetadata("Organisation ID", response.account);
            AppSettings.Persistent.displayName = response.accountName;
            AppSettings.Save();
        }

        /// <summary>
        /// Loads the user's profile, then fills in modules, class learner and class name (blank
        /// when missing) and data sharing. It saves, and only then calls onComplete, so waiters
        /// resume with a fully saved profile.
        /// </summary>
        private static void HandleEnrolledUserProfile(AppLoginResponse response, System.Action onComplete, UserProfileManager userProfileManager, string modules)
        {
            userProfileManager.LoadEnrolledUserProfile(response.user, response.userName, s =>
            {
                UserProfile profile = userProfileManager.userProfile;
                profile.userSessionConfig.SetAvailableContent(modules);
                profile.userSessionConfig.classLearnerId = response.classLearner ?? "";
                profile.userSessionConfig.className = response.name ?? "";
                profile.userSessionConfig.dataSharing = response.dataSharing;
                userProfileManager.Save(false);
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Reports the sessions used since the last provisioning and receives a new allowance. The
        /// device token goes in the query string, so it must be set before this runs.
        /// </summary>
        public IEnumerator PostDeviceProvisionRequest_CR()
        {
            Status = ErrorCodes.OK;
            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, ProvisionRequest.APICALL + "?token=" + AppSettings.Persistent.deviceSessionToken)
            };
            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
            }
            ;

            // Post, and wait for a response.
            ProvisionRequest post = new ProvisionRequest()
            {
                tokensConsumed = AppSettings.Persistent.sessionsConsumedSinceLastProvision
            };

            request.Body = post;
            bool completed = false;

            RestClient.Post<DeviceProvisionResponse>(request)
                .Then(response =>
                {
                    completed = true;
                    OnDeviceProvisionResponse(response);
                    BSLogger.Log("Provisioning response: " + response.provisionSessionCount + " sessions to use by " + response.provisionExpiry, BSLogger.LogClassification.Network);
                })
                .Catch(ex =>
                {
                    // Status starts as Unknown and is refined by substrings in the error body,
                    // checked in order: device, sessions, account, user. The first match wins, so
                    // a body mentioning both "device" and "user" gives DeviceUnregistered.
                    Status = ErrorCodes.Unknown;
                    completed = true;

                    RequestException err = ex as RequestException;
                    if (err != null && err.Response.Contains("device"))
                        Status = ErrorCodes.DeviceUnregistered;
                    else if (err != null && err.Response.Contains("sessions"))
                        Status = ErrorCodes.SessionsExceeded;
                    else if (err != null && err.Response.Contains("account"))
                        Status = ErrorCodes.AccountExpired;
                    else if (err != null && err.Response.Contains("user"))
                        Status = ErrorCodes.UserInvalid;

                    Debug.LogError("devices/provision failed: " + ex.Message + " => " + (ex as RequestException)?.Response);
                });
            yield return new WaitUntil(() => completed);
        }

        /// <summary>
        /// Stores the server's new allowance and replaces the stored device token. The consumed
        /// count goes back to 0 because the server has now received it, and the expiry string is
        /// parsed with DateTime.Parse.
        /// </summary>
        private void OnDeviceProvisionResponse(DeviceProvisionResponse response)
        {
            AppSettings.ClearLocalOperationMode();

            // We're contactable, so we can reset consumption to 0.
            AppSettings.Persistent.sessionsConsumedSinceLastProvision = 0;

            AppSettings.Persistent.sessionsRemaining = response.provisionSessionCount;
            AppSettings.Persistent.nextProvisioningTime = System.DateTime.Parse(response.provisionExpiry);
            AppSettings.Persistent.lastProvisioningTime = System.DateTime.Now;

            // Refreshed on every provisioning reply, so a warning disappears once the server stops
            // sending it.
            lowSessionWarning = response.lowSessionWarning;

            AppSettings.Persistent.deviceSessionToken = response.deviceToken;
            // The flag is only ever raised here, never cleared, so an earlier request for an
            // update stays in force.
            if (response.requireSettingsUpdate)
            {
                configRequiresUpdate = true;
            }
            AppSettings.Save();
        }

        /// <summary>
        /// Settings are up to date only when a display name and app version are stored, the stored
        /// version matches the running major.minor version, and no update flag is raised. For
        /// example, a stored "1.4" against a running "1.5" returns true.
        /// </summary>
        public bool IsDeviceSettingsUpdateRequired()
        {
            // If we never retrieved settings, or on a change of app version, we need to refresh settings.
            if (!string.IsNullOrEmpty(AppSettings.Persistent.displayName) &&
                !string.IsNullOrEmpty(AppSettings.Persistent.appVersion)
                && ApplicationHelper.GetMajorMinorAppVersion() == AppSettings.Persistent.appVersion
                && !configRequiresUpdate)
            {
                return false;
            }
            BSLogger.Log("Refreshing app config from server. Config requires update = " + configRequiresUpdate + ". Previous appVersion " + AppSettings.Persistent.appVersion + " this appVersion " + ApplicationHelper.GetMajorMinorAppVersion(), BSLogger.LogClassification.Info);
            return true;
        }

        /// <summary>
        /// Fetches device settings and config, then reconciles the active user. A change of
        /// "session/user" between before and after the request decides whether the profile is
        /// rebuilt.
        /// </summary>
        public IEnumerator GetDeviceSettings_CR()
        {
            RequestHelper request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, GetDeviceSettingsRequest.APICALL + "?token=" + AppSettings.Persistent.deviceSessionToken)
            };

            request.Headers = new Dictionary<string, string> { { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                                                                    { "appBundleVersion", BuildInfo.BUNDLE_VERSION }
            }
            ;

            Status = ErrorCodes.OK;

            // Get device settings, including what user is currently active on the device
            bool completed = false;

            // Captured before the request because OnGetDeviceSettingsResponse rewrites the
            // persistent config that holds this key.
            string previousSessionUser = ConfigManager.Get("session/user");

            RestClient.Get<GetDeviceSettingsResponse>(request)
                .Then(response =>
                {

                    completed = true;
                    OnGetDeviceSettingsResponse(response);
                })
                .Catch(ex =>
                {
                    completed = true;
                    // On failure the config is left unchanged, so the user comparison below finds
                    // no difference and does nothing.
                    Status = ErrorCodes.Unknown;
                    Debug.LogError("devices/settings failed with " + ex);
                });

            // Wait for settings to come back from the server
            yield return new WaitUntil(() => { return completed; });

            string currentSessionUser = ConfigManager.Get("session/user");

            // Are we receiving a new/different user from the server?
            if (previousSessionUser != currentSessionUser)
            {
                // That active user was blanked, so revert to anonymous
                if (string.IsNullOrEmpty(currentSessionUser))
                {
                    // The server cleared the active user, so the device falls back to an anonymous
                    // profile.
                    UserProfileManager.Instance.Reset();
                    UserProfileManager.Instance.CreateAnonUserProfile();
                }
                else // We have a new, active user, so retrieve their user profile from the device
                {
                    // The server named a different user; this yields until that user's profile has
                    // loaded and its result is in Status.
                    yield return GetActiveUsersProfile_CR();
                }
            }
        }

        /// <summary>
        /// Loads the profile of the user named in config, with an empty user name. The callback's
        /// error code becomes Status, and the wait ends when the callback runs.
        /// </summary>
        IEnumerator GetActiveUsersProfile_CR()
        {
            bool onComplete = false;
            string user = ConfigManager.Get("session/user");
            string userName = "";
            UserProfileManager.Instance.LoadEnrolledUserProfile(user, userName, err =>
            {
                Status = err;
                onComplete = true;
            });

            yield return new WaitUntil(() => onComplete == true);
        }

        private void OnGetDeviceSettingsResponse(GetDeviceSettingsResponse response)
        {
            // Storing the running version and a display name is what lets
            // IsDeviceSettingsUpdateRequired return false on later checks.
            AppSettings.Persistent.appVersion = ApplicationHelper.GetMajorMinorAppVersion();
            AppSettings.Persistent.lastConfigUpdate = System.DateTime.Now;

            // An empty logo in the reply keeps the previously stored one.
            if (!string.IsNullOrEmpty(response.logoData))
            {
                PlayerPrefs.SetString("logo", response.logoData);
            }
            AppSettings.Persistent.displayName = response.displayName;
            AppSettings.Persistent.content = response.content;

            BSLogger.Log("Activating content: " + string.Join(",", response.content.ToArray()), BSLogger.LogClassification.Info);

            AppSettings.Save();

            // Kiosk mode is intentionally cleared as we expect the following response to specify new information
            // And we don't want it to hang around
            if (ConfigManager.GetBool("kiosk", false))
            {
                ConfigManager.Reset(ConfigManager.Layer.Persistent);
            }

            ConfigManager.FromJson(ConfigManager.Layer.Persistent, response.config);

            // Local deployments write their own deployment options back after FromJson, so the
            // server's values do not replace them; the save below then persists the result.
            if (ApplicationLauncher.Instance.DeploymentOptions.id.Contains("localhost"))
            {
                // DeploymentOptions from app.json5 on localhost have been overwritten by this response (uses values from server instead)
                // So we have to write back the deploymentOptions from app.json5. So save persistent again, it's going to happen later anyway.
                ApplicationLauncher.Instance.DeploymentOptions.WriteToConfig(ConfigManager.Layer.Persistent);
            }

            ConfigManager.SavePersistent();

            Debug.Log("New device prefs received from server");
        }

        /// <summary>
        /// Returns true when no device session token is stored, the same test as
        /// DeviceRequiresRegistration.
        /// </summary>
        bool IsDeviceRegistered
        {
            get { return string.IsNullOrEmpty(AppSettings.Persistent.deviceSessionToken); }
        }

        /// <summary>
        /// Valid while sessions remain or the next provisioning time is still ahead. For example, 0
        /// sessions with a provisioning time of yesterday is invalid, while 0 sessions with a time
        /// of tomorrow is valid.
        /// </summary>
        public bool ProvisioningValid
        {
            get { return NumSessionsLeftBeforeProvisioning > 0 || (NextProvisioningTime > System.DateTime.Now); }
        }

        /// <summary>
        /// True whenever any network is reachable, so offline devices only check in once
        /// provisioning has run out or a reprovision is forced.
        /// </summary>
        public bool ShouldCheckInToServer
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable || !ProvisioningValid || forceReprovision; }
        }

        public int NumSessionsLeftBeforeProvisioning
        {
            get { return skipLicensing ? 1 : AppSettings.Persistent.sessionsRemaining; }
        }

        public System.DateTime NextProvisioningTime
        {
            get { return AppSettings.Persistent.nextProvisioningTime; }
        }

        /// <summary>
        /// Uses one session. It is refused when licensing is skipped, when no device token is
        /// stored, or when no sessions are left. The count is updated and saved before any network
        /// call, so usage is kept even if provisioning then fails.
        /// </summary>
        public bool ConsumeSessionToken()
        {
            // If licensing disabled in app.appconfig or device not yet activated
            if (skipLicensing || IsDeviceRegistered || NumSessionsLeftBeforeProvisioning == 0)
            {
                BSLogger.Log("Tried to consume token but we've not got any left or not activated", BSLogger.LogClassification.Info);
                return false;
            }

            // For example, 3 remaining and 0 consumed become 2 and 1; a successful provisioning
            // reply later sets the remaining count from the server and the consumed count back to
            // 0.
            AppSettings.Persistent.sessionsConsumedSinceLastProvision++;
            AppSettings.Persistent.sessionsRemaining--;
            AppSettings.Save();

            // Immediately try and talk to the server... Could extend this to wait if desired
            if (AppSettings.Features.Internet)
            {
                // Started without waiting for the result, so this method returns true before the
                // server answers, and Status changes later when the reply arrives.
                StartCoroutine(PostDeviceProvisionRequest_CR());
            }

            BSLogger.Log($"Consumed token. {NumSessionsLeftBeforeProvisioning} tokens remaining",
                        BSLogger.LogClassification.Info);

            return true;
        }
    }
}
