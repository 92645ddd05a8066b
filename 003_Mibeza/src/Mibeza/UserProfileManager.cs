/*
 * Owns the current user profile and keeps it in step with device storage and the licensing server.
 * Profiles are stored as JSON in SecurePlayerPrefs under a single key, and LoadFromDevice
 * initialises that store before reading. Enrolled profiles are filled from the server and saved
 * locally only on success. Save writes locally and, for non-anonymous users with internet enabled,
 * posts the profile back. GetConfigSession refreshes the session config, which the unlock and
 * checkpoint queries read.
 */
using Mibeza.Utility;
using CommandTerminal;
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mibeza
{
    public class UserProfileManager : Singleton<UserProfileManager>
    {
        public UserProfile userProfile;
        /// <summary>
        /// Guest and enrolled users count as signed in; anonymous or missing profiles do not.
        /// </summary>
        public bool UserSignedIn => userProfile != null && userProfile.userType != UserProfile.UserType.Anon;
        public bool skipAvatarSetup;

        private const string USER_PROFILE_PREF_KEYS = "userProfile";

        /// <summary>
        /// Learners without a class learner ID fall back to the build's content list when the
        /// config lists no units. Class learners get exactly the config's units, possibly none.
        /// </summary>
        public string[] GetUnlockedUnitIDs()
        {
            string[] _unlockedUnits = userProfile.userSessionConfig.AvailableContentDictionary.Keys.ToArray();
            if (string.IsNullOrEmpty(userProfile.userSessionConfig.classLearnerId))
                return _unlockedUnits.Length > 0 ? _unlockedUnits : AppSettings.Persistent.content;
            return _unlockedUnits;
        }

        /// <summary>
        /// An empty array means either that the module is absent or that it was listed without
        /// checkpoints; callers cannot tell which from the result.
        /// </summary>
        public string[] GetUnlockedCheckpointsForModule(string moduleID)
        {
            Dictionary<string, string[]> _enabledModules = userProfile.userSessionConfig.AvailableContentDictionary;
            if (_enabledModules.ContainsKey(moduleID))
                return _enabledModules[moduleID];
            return Array.Empty<string>();
        }

        public bool IsUnitLocked(string unitID)
        {
            if (AppSettings.DemoMode || IntentLaunchManager.Instance.HasLaunchParameters) return false;
            var unlocked = GetUnlockedUnitIDs();
            // Locked unless some unlocked ID matches ignoring case; for example "unitA" is
            // unlocked by "UNITA".
            return unlocked.All(t => !unitID.Equals(t, StringComparison.OrdinalIgnoreCase));
        }

        public void CreateAnonUserProfile()
        {
            // Anonymous profiles have no ID and are saved at once; Save will not post them to the
            // server.
            userProfile = new UserProfile
            {
                userType = UserProfile.UserType.Anon,
                ID = null,
                displayName = "",
                signInTime = DateTime.Now
            };
            SaveToDevice();
        }

        public void CreateGuestUserProfile(string userID, string userName)
        {
            userProfile = new UserProfile
            {
                userType = UserProfile.UserType.Guest,
                ID = userID,
                displayName = userName,
                signInTime = DateTime.Now
            };
            SaveToDevice();
        }

        public void LoadEnrolledUserProfile(string userID, string userName, Action<LicenseManager.ErrorCodes> callback)
        {
            userProfile = new UserProfile
            {
                userType = UserProfile.UserType.Enrolled,
                ID = userID,
                displayName = userName,
                signInTime = DateTime.Now
            };
            // The in-memory profile is replaced before the request. On failure it stays set, with
            // its server fields unfilled, but is not saved.
            GetProfileFromServer(userID, (res) =>
            {
                if (res == LicenseManager.ErrorCodes.OK)
                    SaveToDevice();
                callback?.Invoke(res);
            });
        }

        public bool IsCheckpointAvailableToUser(string moduleID, string checkpointID)
        {
            // While a course is playing, every checkpoint counts as available.
            if (Content.ContentTracker.isPlayingCourse())
                return true;

            if (userProfile.userSessionConfig.AvailableContentDictionary.ContainsKey(moduleID) == false)
            {
                Debug.LogWarning($"Have a request for a checkpoint in a module {moduleID} we don't have permission");
                return true;
            }
                var availableCheckpointsForModule = userProfile.userSessionConfig.AvailableContentDictionary[moduleID];
            // An empty checkpoint list for the module means every checkpoint in it is available.
            return availableCheckpointsForModule.Contains(checkpointID) || availableCheckpointsForModule.Length == 0;
        }

        private void SaveToDevice()
        {
            var json = JsonConvert.SerializeObject(userProfile);
            SecurePlayerPrefs.SetString(USER_PROFILE_PREF_KEYS, json);
            SecurePlayerPrefs.Save();
        }

        public void Save(bool syncToServer = true)
        {
            SaveToDevice();
            DashboardReporter.UpdateProfileInformation();
            // Posting is skipped when offline, when syncToServer is false, or for anonymous users;
            // the device copy and the dashboard are updated in every case.
            if (AppSettings.Features.Internet && syncToServer && userProfile.userType != UserProfile.UserType.Anon)
            {
                PostProfileToServer(userProfile.ID, (x) =>
                {
                    BSLogger.Log($"Profile Post Result: {x.ToString()}", BSLogger.LogClassification.Network);
                });
            }
        }

        public void LoadFromDevice()
        {
            userProfile = new UserProfile();
            // The store must be initialised before GetString is called.
            SecurePlayerPrefs.Initialize("YOUR_PREFS_KEY", "YOUR_PREFS_SALT");
            string json = SecurePlayerPrefs.GetString(USER_PROFILE_PREF_KEYS);

            // userProfile starts as a blank profile, so a missing key, empty JSON or a
            // deserialization exception leaves that blank profile in place.
            try
            {
                if (!string.IsNullOrEmpty(json))
                    userProfile = JsonConvert.DeserializeObject<UserProfile>(json);

                BSLogger.Log($"Loaded user profile from device {userProfile.displayName}", BSLogger.LogClassification.Info);
            }
            catch (Exception ex)
            {
                Debug.LogError("User Profile is broken! " + ex);
            }

            // Progression is rebuilt from locally saved sessions after the profile is chosen,
            // including when it is blank.
            userProfile.ModuleProgression.BuildFromSavedSessions();
            DashboardReporter.UpdateProfileInformation();
        }

        /// <summary>
        /// Clears locally stored sessions, user files and class mode. It then overwrites the stored
        /// profile with an empty one rather than leaving the key absent.
        /// </summary>
        public void Reset()
        {
            ScenarioManager.DeleteSessionFromLocalStorage();
            DocumentManager.Instance.RemoveUserFiles();
            userProfile = new UserProfile();
            Content.ContentTracker.ClassID = null;
            Content.ContentTracker.UserContentMode = Content.ContentTracker.Mode.Unknown;
            SecurePlayerPrefs.DeleteKey(USER_PROFILE_PREF_KEYS);
            SecurePlayerPrefs.SetString(USER_PROFILE_PREF_KEYS, JsonConvert.SerializeObject(new UserProfile()));
            SecurePlayerPrefs.Save();
        }

        /// <summary>
        /// Unlike ResetInduction, this persists the cleared flag to the device.
        /// </summary>
        private void ClearCompletedOnboarding()
        {
            userProfile.completedOnboarding = false;
            SaveToDevice();
        }

        private void GetProfileFromServer(string userID, Action<LicenseManager.ErrorCodes> callback)
        {
            // Without internet the callback gets Connection immediately and no request is sent.
            if (!AppSettings.Features.Internet)
            {
                callback?.Invoke(LicenseManager.ErrorCodes.Connection);
                return;
            }

            var request = new RequestHelper()
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, GetUserProfileRequest.Url(userID)),
                Headers = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "apikey" , NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                    { "appBundleVersion" , BuildInfo.BUNDLE_VERSION }
                },
            };

            
            RestClient.Get<GetUserProfileResponse>(request)
                .Then(response =>
                {
                    // Server values overwrite avatar, name, onboarding and agreements; a null
                    // agreements array becomes an empty dictionary.
                    userProfile.completedOnboarding = response.completedOnboarding;
                    userProfile.currentAvatar = response.avatar;
                    userProfile.displayName = response.displayName;
                    userProfile.agreements = response.agreements != null ? response.agreements.ToDictionary(kvp => kvp.agreementKey, kvp => kvp.value) : new Dictionary<string, bool>();
                    // Local sessions are wiped and replaced by the server's sessions. Each is
                    // saved locally even if its module is not in this app's manifest, but only
                    // known modules update progression.
                    ScenarioManager.DeleteSessionFromLocalStorage();
                    for (int i = 0; i < response.sessions.Length; i++)
                    {
                        var session = JsonConvert.DeserializeObject<Session>(response.sessions[i]);
                        ScenarioManager.SaveSessionToLocalStorage(session);
                        if (Singleton<ScenarioManager>.Instance.Manifest.GetUnitInfoWithID(session.scenarioID, false) == null)
                        {
                            Debug.LogWarning($"This app does not contain the module {session.scenarioID} skipping");
                            continue;
                        }

                        userProfile.ModuleProgression.SetFromSession(session);
                    }

                    callback?.Invoke(LicenseManager.ErrorCodes.OK);
                })
                .Catch(ex =>
                {
                    // Any request or handler error reports Unknown to the caller.
                    Debug.LogError("Could not get profile for user from server" + ex);
                    callback?.Invoke(LicenseManager.ErrorCodes.Unknown);
                });
        }

        [RegisterCommand(Help = "Reset Induction Completed", MinArgCount = 0, MaxArgCount = 0)]
        public static void ResetInduction(CommandArg[] args)
        {
            // Changes only the in-memory flag; it reaches storage on the next save.
            Singleton<UserProfileManager>.Instance.userProfile.completedOnboarding = false;
        }

        private void PostProfileToServer(string userID, Action<LicenseManager.ErrorCodes> callback)
        {
            if (!AppSettings.Features.Internet)
            {
                callback?.Invoke(LicenseManager.ErrorCodes.Connection);
                return;
            }

            var request = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, PostUserProfileRequest.Url(userID)),
                Headers = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "apikey" , NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                    { "appBundleVersion" , BuildInfo.BUNDLE_VERSION }
                },
            };

            // Sends the avatar, onboarding state and agreements as key/value pairs; sessions are
            // sent as null.
            PostUserProfileRequest data = new PostUserProfileRequest()
            {
                avatar = userProfile.currentAvatar,
                sessions = null,
                completedOnboarding = userProfile.HasCompletedOnboarding(),
                agreements = userProfile.agreements.Select(kvp => new KeyValueStringBoolean { agreementKey = kvp.Key, value = kvp.Value }).ToArray()
            };

            request.Body = data;

            RestClient.Post<PostUserProfileResponse>(request)
                .Then(response =>
                {
                    callback?.Invoke(LicenseManager.ErrorCodes.OK);
                })
                .Catch(ex =>
                 {
                     Debug.LogError("Could not post profile to server: " + ex);
                     callback?.Invoke(LicenseManager.ErrorCodes.Unknown);
                 });
        }

        public void GetConfigSession(Action<LicenseManager.ErrorCodes> callback)
        {
            // Uses the stored class learner ID, which the response then replaces along with the
            // class name and data sharing.
            string userID = userProfile.ID;
            string classLearnerId = userProfile.userSessionConfig.classLearnerId;
            var request = new RequestHelper()
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, GetUserSessionConfigRequest.Url(userID, classLearnerId)),
                Headers = new Dictionary<string, string>()
            {
                { "apikey" , NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                { "sessionToken" , AppSettings.Persistent.deviceSessionToken },
                { "appBundleVersion" , BuildInfo.BUNDLE_VERSION }
            }
            };

            RestClient.Get<GetUserSessionConfigResponse>(request)
                .Then(response =>
                {
                    // The module list is joined with commas into the config text that
                    // UserSessionConfig parses; for example ["u1(c1,c2)", "u2"] becomes
                    // "u1(c1,c2),u2". A null list becomes an empty string.
                    var __availableModules = String.Join(",", response.moduleSelection ?? Array.Empty<string>());
                    userProfile.userSessionConfig.SetAvailableContent(__availableModules);
                    userProfile.userSessionConfig.className = response.className;
                    userProfile.userSessionConfig.classLearnerId = response.classLearnerId;
                    userProfile.userSessionConfig.dataSharing = response.dataSharing;
                    // Saves locally without posting the profile back to the server.
                    Save(false);
                    callback?.Invoke(LicenseManager.ErrorCodes.OK);
                })
                .Catch(ex =>
                {
                    Debug.LogError("Could not get user session config from server: " + ex);
                    callback?.Invoke(LicenseManager.ErrorCodes.Unknown);
                });
        }
    }
}
