/*
 * Owns the avatar instances in the scene, keyed by lowercased character name, and loads, shows,
 * remaps and removes them. LoadAvatar instantiates the bank's loaded prefab under this object; the
 * name "User" marks the user avatar, which LoadAndSetupUserAvatar then sizes, seats and embodies.
 * Cast methods load missing characters as inactive, and SetVisibleCast turns them on by name.
 * UnloadAvatar destroys an instance and reports when it was the user avatar. ChangeUserAvatarCR
 * chains profile save, fade, addressable reload and setup in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.VR;
using Mibeza.Avatars;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mibeza.Avatars
{
    public class AvatarManager : Singleton<AvatarManager>
    {
        /// <summary>
        /// Matches the lowercased dictionary key under which LoadAvatar("User", …) stores the user
        /// avatar.
        /// </summary>
        private const string USER_AVATAR_NAME = "user";
        public AvatarVisibilityToggledEvent OnAvatarVisibilityToggled;

        [Header("Debug")]
        public bool autoloadAvatarsInScene = true;

        public string defaultUserAvatar = "";

        [SerializeField]
        private Avatar[] avatars;


        /// <summary>
        /// Every method lowercases a name before using it as a key, so lookups are
        /// case-insensitive.
        /// </summary>
        private Dictionary<string, Avatar> loadedAvatars = new Dictionary<string, Avatar>();
        public AvatarBank avatarBank;

        private Material handsVisibleMaterial;
        public Avatar activeAvatar { get; private set; }

        private Avatar userAvatar;
        private Avatar pelnetropedUserAvatar;
        /// <summary>
        /// The bank ID last passed to LoadAndSetupUserAvatar. It is recorded even when that load
        /// fails, and LoadCast uses it to resolve the twin ID.
        /// </summary>
        private string userAvatarBankID;
        private ScenarioManager scenarioManager;

        public Avatar[] Avatars {
            get { return avatars; }
        }

        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public List<Avatar> LoadedAvatars {
            get { return loadedAvatars.Values.ToList(); }
        }

        /// <summary>
        /// UnloadAvatar invokes this with false just before it destroys the user avatar.
        /// </summary>
        public static Action<Avatar, bool> OnEmbodimentChange;

        #region Mono
        private void Awake()
        {
            OnAvatarVisibilityToggled = new AvatarVisibilityToggledEvent();
            scenarioManager = Singleton<ScenarioManager>.Instance;
        }
        #endregion

        #region Editorial

        #endregion

        #region LegacyExtPUBLIC
        public bool IsUserAvatar(Avatar avatar)
        {
            return avatar == userAvatar;
        }

        /// <summary>
        /// The profile's avatar name must exist in the bank, because the looked-up entry is used
        /// without a null check.
        /// </summary>
        public static SimpleAvatarInfo GetUserAvatarInfo()
        {
            var info = Instance.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName());

            return new SimpleAvatarInfo(info.gender.ToString(), info.ageGroup.ToString(), info.raceGroup.ToString());
        }

        /// <summary>
        /// Loads under the key "user"; if an avatar is already there, that instance is returned and
        /// set up again whatever avatarName says. It is resized to the profile's standing eye
        /// height. It is embodied and given the rig's point of view only if a seat is found (the
        /// named seat, or the default user seat), and default hands are hidden either way.
        /// </summary>
        public Avatar LoadAndSetupUserAvatar(string avatarName, string seatName = "")
        {
            if (string.IsNullOrEmpty(avatarName)) {
                return null;
            }
            Avatar avatar = LoadAvatar("User", avatarName);
            userAvatarBankID = avatarName;

            if (!avatar) {
                return null; // This may just mean that the app has no assets
            }


            // Scale avatar
            if (Singleton<UserProfileManager>.Instance) {
                UserProfile profile = Singleton<UserProfileManager>.Instance.userProfile;
                if (profile != null) {
                    avatar.Resize(profile.standingEyeHeight);
                }
            }

            // Place in a seat, if present
            AvatarSeat seat;
            if (string.IsNullOrEmpty(seatName)) {
                seat = Singleton<EnvironmentManager>.Instance.GetUserSeat();
            } else {
                seat = Singleton<EnvironmentManager>.Instance.GetSeat(seatName);
            }

            PlayerRigManager playerRigManager = Singleton<PlayerRigManager>.Instance;
            if (seat) {
                avatar.SetEmbodied(true);
                avatar.PlaceInSeat(seat);

                playerRigManager.ActiveRig.SwitchToAvatarsPoV(avatar, PlayerRig.PoVMode.Embodied);
            }
            else {
                Debug.Log("No default seat found for user");
            }

            playerRigManager.ShowDefaultHands(false);

            DashboardReporter.SetUserMetadata("Selected Avatar", avatarName);

            return avatar;
        }

        /// <summary>
        /// Picks the active non-embodied avatar whose head direction has the largest dot product
        /// with the rig's forward vector. Because the best value starts at 0, only avatars in front
        /// are eligible: straight ahead scores 1, and 60° off scores 0.5. Returns null if all are
        /// behind. Requires a loaded user avatar.
        /// </summary>
        public Avatar GetLookedAtAvatar()
        {
            float eyeGaze = 0;
            Avatar gazedAvatar = null;
            Avatar[] avatars = GetActiveAvatars();

            Vector3 headFwd = PlayerRigManager.Instance.ActiveRig.eyeTarget.forward;
            Vector3 userHeadPosition = GetUserAvatar().HeadTransform.position;
            foreach (Avatar avatar in avatars) {
                Vector3 lookVector = (avatar.HeadTransform.position - userHeadPosition).normalized;
                float fov = Vector3.Dot(headFwd, lookVector);
                if (fov > eyeGaze) {
                    eyeGaze = fov;
                    gazedAvatar = avatar;
                }
            }

            return gazedAvatar;
        }

        /// <summary>
        /// Returns the cached instance when the name is already loaded. The model ID must exist in
        /// the bank. If its prefab is not loaded yet, the call returns null: inside content it logs
        /// an error, and outside it clears the profile's avatar choice.
        /// </summary>
        public Avatar LoadAvatar(string avatarName, string avatarModelName)
        {
            if (loadedAvatars.ContainsKey(avatarName.ToLower())) {
                return loadedAvatars[avatarName.ToLower()];
            }
            GameObject prefab = avatarBank.GetAvatarInfoByID(avatarModelName).loadedAvatar;

            if (prefab == null) {
                if (Singleton<StepSequencer>.Instance.InsideContent()) { // Editor mode
                    prefab = avatarBank.GetAvatarInfoByID(avatarModelName).loadedAvatar;
                    if (prefab == null) {
                        Debug.LogError("Avatar model " + avatarModelName + " is not loaded");
                        return null;
                    }
                }
                else {
                    Singleton<UserProfileManager>.Instance.userProfile.ClearAvatar();
                    return null;
                }
            }

            GameObject go = Instantiate(prefab);
            // The GameObject name is what LoadCast later compares with cast character names when
            // deciding what to remove.
            go.name = avatarName;
            go.transform.parent = transform;

            Avatar avatar = go.GetComponent<Avatar>();
            if (!avatar) {
                Debug.LogError("Cannot find Avatar component on model " + avatarModelName);
                return null;
            }
            loadedAvatars.Add(avatarName.ToLower(), avatar);

            // Only the exact, case-sensitive name "User" sets userAvatar, even though the key
            // itself is lowercased.
            if (avatarName == "User") {
                userAvatar = avatar;
            }


            return avatar;
        }

        /// <summary>
        /// For each character, the remap string is resolved against the session states. An empty
        /// result keeps the current avatar; otherwise the key is unloaded and reloaded with the new
        /// model.
        /// </summary>
        public void RemapAvatars(Staging staging)
        {
            for (int i = 0; i < staging.NumCharacters; i++) {
                string newAvatar = Mustache.Replace(staging.CharacterRemap(i), Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                if (!string.IsNullOrEmpty(newAvatar)) {
                    string key = staging.Characters[i];
                    UnloadAvatar(key);
                    LoadAvatar(key, newAvatar);
                }
            }
        }

        /// <summary>
        /// Each loaded avatar except "user" is activated only if its key equals,
        /// case-insensitively, one of the resolved character names, and is deactivated otherwise.
        /// </summary>
        public void SetVisibleCast(string[] characters)
        {
            bool found = false;

            foreach (KeyValuePair<string, Avatar> c in loadedAvatars) {
                if (c.Key != USER_AVATAR_NAME) { // never deactive 'user'
                    found = false;
                    for (int i = 0; i < characters.Length; i++) {
                        string toBeActiveCharacter = Mustache.Replace(characters[i], Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                        if (c.Key.ToLower() == toBeActiveCharacter.ToLower()) {
                            found = true;
                            break;
                        }
                    }
                    c.Value.gameObject.SetActive(found);
                }
            }
        }

        /// <summary>
        /// New avatars are loaded inactive so that SetVisibleCast decides when they appear. A
        /// custom animation set from the cast member overrides the prefab's set. Failed loads are
        /// skipped.
        /// </summary>
        public void LoadCast(CastMember[] castMembers, bool removeUnusedAvatars = true)
        {
            foreach (CastMember member in castMembers) {
                if (!IsAvatarLoaded(member.character)) {
                    string bankAvatarID = (member.bankID == AvatarBank.USER_AVATAR_TWIN_ID) ? userAvatarBankID : member.bankID;
                    Avatar loadedAvatar = LoadAvatar(member.character, bankAvatarID);
                    if (!loadedAvatar) {
                        continue;
                    }
                    loadedAvatar.eyesAndHead.UpdateStareIntensity();

                    if (member.customAnimationSet) {
                        loadedAvatar.animationSet = member.customAnimationSet;
                    }

                    loadedAvatar.gameObject.SetActive(false);
                }
            }

            if (removeUnusedAvatars) {
                List<string> toRemove = new List<string>();

                // Removal compares the cast with each avatar's GameObject name, not its key. Names
                // are collected first because unloading removes dictionary entries, which would
                // break the enumeration in progress.
                bool found = false;
                foreach (System.Collections.Generic.KeyValuePair<string, Avatar> c in loadedAvatars) {
                    if (c.Value != userAvatar) {
                        found = false;
                        for (int i = 0; i < castMembers.Length; i++) {
                            if (string.Compare(castMembers[i].character, c.Value.name, true) == 0) {
                                found = true;
                                break;
                            }
                        }

                        if (!found) {
                            toRemove.Add(c.Value.name);
                        }
                    }
                }

                foreach (string candidateToRemove in toRemove) {
                    UnloadAvatar(candidateToRemove);
                }
            }
        }

        /// <summary>
        /// Keys are gathered before unloading for the same enumeration reason. onComplete runs
        /// synchronously, after the Destroy calls have been issued.
        /// </summary>
        public void UnloadAll(bool keepUser = false, Action onComplete = null)
        {
            List<string> targets = new List<string>();
            foreach (KeyValuePair<string, Avatar> c in loadedAvatars) {
                if (!keepUser || c.Value != userAvatar) {
                    targets.Add(c.Key);
                }
            }

            for (int i = 0; i < targets.Count; i++) {
                UnloadAvatar(targets[i]);
            }

            onComplete?.Invoke();
        }

        /// <summary>
        /// Resolves the name through Mustache and then lowercases it. A missing "user" is not
        /// warned about, since the user avatar may legitimately be absent.
        /// </summary>
        public Avatar GetAvatar(string name, bool errorOnNotFound = true)
        {
            if (name.IsNullOrWhitespace()) {
                if (errorOnNotFound) {
                    Debug.LogWarning("Requested avatar name is empty or null.");
                }
                return null;
            }
            name = Mustache.Replace(name, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
            name = name.ToLower();
            if (loadedAvatars.ContainsKey(name)) {
                return loadedAvatars[name];
            }
            else {
                string allAvatarsCachedDebug = String.Join(",", loadedAvatars.Keys.ToArray());

                if (errorOnNotFound && (name != USER_AVATAR_NAME)) {
                    Debug.LogWarning("Requested avatar '" + name + "' was not found in loaded avatars " + allAvatarsCachedDebug + " ");
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike GetAvatar, the name is not passed through Mustache first.
        /// </summary>
        public bool IsAvatarLoaded(string name)
        {
            return loadedAvatars.ContainsKey(name.ToLower());
        }

        /// <summary>
        /// Names that are not loaded are ignored. Object.Destroy takes effect at the end of the
        /// frame, but the key is removed at once.
        /// </summary>
        public void UnloadAvatar(string name)
        {
            string toRemoveName = name.ToLower();
            if (loadedAvatars.ContainsKey(toRemoveName)) {
                // notify when user avatar is unloaded
                if (loadedAvatars[toRemoveName] == userAvatar) {
                    OnEmbodimentChange?.Invoke(userAvatar, false);
                    userAvatar = null;
                }

                Object.Destroy(loadedAvatars[toRemoveName].gameObject);
                loadedAvatars.Remove(toRemoveName);
            }
        }

        public Avatar GetUserAvatar()
        {
            return userAvatar;
        }

        public Avatar[] GetLoadedAvatars(bool includeUser = false)
        {
            if (includeUser) {
                return loadedAvatars.Values.ToArray();
            }
            else {
                return loadedAvatars.Values.Where(c => c != userAvatar).ToArray();
            }
        }

        /// <summary>
        /// Without includeUser, this excludes the currently embodied avatar, which may differ from
        /// the user avatar. The embodied avatar is re-queried for each element.
        /// </summary>
        public Avatar[] GetActiveAvatars(bool includeUser = false)
        {
            if (includeUser) {
                return loadedAvatars.Values.Where(c => c.gameObject.activeInHierarchy).ToArray();
            }
            else {
                return loadedAvatars.Values.Where(c => c.gameObject.activeInHierarchy && c != GetCurrentlyEmbodiedAvatar()).ToArray();
            }
        }

        /// <summary>
        /// GetAvatar may return null for an unknown subject; that null is passed straight to
        /// AvatarDirection.Play.
        /// </summary>
        public void SetupAvatarsFromScript(Script script)
        {
            if (script == null) {
                Debug.LogError("Missing script");
                return;
            }
            for (int i = 0; i < script.startAvatarDirection.Length; i++) {
                AvatarDirection direction = script.startAvatarDirection[i];
                AvatarDirection.Play(GetAvatar(direction.subject), direction);
            }
        }

        /// <summary>
        /// With several avatars embodied, it logs an error and returns the first in dictionary
        /// enumeration order. With none, it returns the user avatar, which may be null.
        /// </summary>
        public Avatar GetCurrentlyEmbodiedAvatar()
        {
            Avatar[] embodied = loadedAvatars.Values.Where(a => a.embodiedByUser).ToArray();

            if (embodied.Length > 1) {
                Debug.LogError("Multiple avatars embodied at the same time!");
            }
            if (embodied.Length == 0) { // None set to embodied, defaults to the user
                return GetUserAvatar();
            }
            else {
                return embodied[0];
            }
        }

        #endregion

        #region RemoteConfig
        /// <summary>
        /// Lists avatars a user may pick: those with a valid addressable key, canBeUser set, and
        /// partOfBuild true.
        /// </summary>
        public List<string> GetUserAvatarsIDsForUnit()
        {
            List<string> ret = new List<string>();
            foreach (AvatarBank.AvatarInfo avatar in avatarBank.avatarInfos) {
                if (avatar.avatarAddressableReference.RuntimeKeyIsValid() && avatar.canBeUser && avatar.partOfBuild) {
                    ret.Add(avatar.ID);
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same three conditions as GetUserAvatarsIDsForUnit.
        /// </summary>
        public List<string> AllowedUserAvatarsFromBank()
        {
            List<string> ret = new List<string>();
            foreach (AvatarBank.AvatarInfo avatar in avatarBank.avatarInfos) {
                if (avatar.avatarAddressableReference.RuntimeKeyIsValid() && avatar.canBeUser && avatar.partOfBuild) {
                    ret.Add(avatar.ID);
                }
            }

            return ret;
        }
        #endregion

        #region Coroutines

        /// <summary>
        /// Order matters: the choice is saved and reported first, then the screen fades out in VR.
        /// The old "User" instance must be unloaded before setup, because LoadAvatar would
        /// otherwise return the cached one. Setup runs only after the async load reports
        /// completion. After the fade-in, script targets are rescanned so that the new avatar's
        /// components can be found.
        /// </summary>
        public IEnumerator ChangeUserAvatarCR(string selectedAvatar, Action onComplete = null)
        {
            AvatarBank.AvatarInfo avi = avatarBank.GetAvatarInfoByID(selectedAvatar);
            if (avi == null) {
                Debug.LogError("Avatar not found in bank");
                yield break;
            }
            UserProfileManager upm = Singleton<UserProfileManager>.Instance;
            upm.userProfile.SetAvatar(selectedAvatar);
            upm.Save(true);

            ReportingManager.Handler.PostEvent(ReportingEvents.Verbs.Embodied, selectedAvatar, JsonConvert.SerializeObject(new ReportingEvents.EmbodiedEvent {
                gender = avi.gender.ToString(),
                raceGroup = avi.raceGroup.ToString(),
                ageGroup = avi.ageGroup.ToString()
            }), null, null);
            BSLogger.Log("User picked avatar " + selectedAvatar, BSLogger.LogClassification.Info);

            if (AppSettings.Features.VR) {
                yield return ScreenFade.Active.FadeOutCR(0.5f);
            }

            // Cleanup existing avatar data
            UnloadAvatar("User");
            AddressablesManager.UnloadUserAvatar();

            yield return new WaitForSeconds(0.5f);

            var loadAvatarOperation = AddressablesManager.LoadAvatarAsync(selectedAvatar);
            yield return new WaitUntil(() => loadAvatarOperation.IsCompleted);
            LoadAndSetupUserAvatar(selectedAvatar);

            if (AppSettings.Features.VR) {
                yield return ScreenFade.Active.FadeInCR(1f);
            }
            ScriptTarget.Rescan();
            onComplete?.Invoke();
        }
        #endregion

        #region new legacy

        /// <summary>
        /// Carries the bank entry's gender, age group and race group as their enum names.
        /// </summary>
        public class SimpleAvatarInfo
        {
            public string gender;
            public string age;
            public string race;

            public SimpleAvatarInfo(string gender, string age, string race)
            {
                this.gender = gender;
                this.age = age;
                this.race = race;
            }
        }

        public class AvatarVisibilityToggledEvent : UnityEvent<bool> { }

        #endregion
    }
}
