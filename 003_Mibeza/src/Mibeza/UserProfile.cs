/*
 * Serializable profile of one user: identity, onboarding state, current avatar, body measurements,
 * session config, module progression and responses to named agreements. The agreement queries tell
 * a missing response apart from a refusal. ClearAvatar saves through the UserProfileManager, while
 * SetAvatar and UserSubmitResponseToAgreement only change memory.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using System;

namespace Mibeza
{
    /// <summary>
    /// Centralised point to build up from. One user profile per application instantiate - UserProfileManager::userProfile
    /// </summary>
    [Serializable]
    public class UserProfile
    {
        public enum UserType { Anon, Guest, Enrolled };

        public string ID;
        public string displayName;
        public UserType userType;
        public bool completedOnboarding;
        public string currentAvatar;

        public Dictionary<string, bool> agreements = new Dictionary<string, bool>();
        public float standingEyeHeight = 1.7f;
        public float shoulderWidth = 0.39f;
        public float sittingHeight = 0.77f;
        public UserSessionConfig userSessionConfig = new UserSessionConfig();
        public ModuleProgression ModuleProgression { get; private set; } = new ModuleProgression();

        public DateTime signInTime = DateTime.Now;

        public bool UserHasAgreedTo(string agreementKey)
        {
            // A key never answered and a key answered false both give false; the next method tells
            // them apart.
            return agreements.ContainsKey(agreementKey) ? agreements[agreementKey] : false;
        }

        public bool UserHasSubmittedResponseToAgreement(string agreementKey)
        {
            return agreements.ContainsKey(agreementKey);
        }

        public void UserSubmitResponseToAgreement(string agreementKey, bool result)
        {
            // Overwrites any earlier answer for the same key.
            agreements[agreementKey] = result;
        }

        public TimeSpan TimeSinceSignIn { get { return DateTime.Now - signInTime; } }

        [CommandTerminal.RegisterCommand(Help = "List progress", MinArgCount = 0, MaxArgCount = 0)]
        public static void ListModuleProgress(CommandTerminal.CommandArg[] args)
        {
            UnityEngine.Debug.Log(Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.GetDebugOutput());
        }

        public string GetUserAvatarName()
        {
            return currentAvatar;
        }

        public void SetAvatar(string avatarName)
        {
            currentAvatar = avatarName;
        }

        public void ClearAvatar()
        {
            currentAvatar = null;
            Singleton<UserProfileManager>.Instance.Save(true);
        }

        /// <summary>
        /// A true "skipOnboarding" config value counts as completed, whatever the stored flag says.
        /// </summary>
        public bool HasCompletedOnboarding() { return ConfigManager.GetBool("skipOnboarding", false) || completedOnboarding; }
    }
}
