/*
 * Downloads, loads and unloads a training unit's content through Unity Addressables: the scenario
 * asset, its scenes and its cast avatars. It reports progress by writing fractions from 0 to 1
 * into the UnitInfo passed in. The usual order is LoadCatalog, then
 * CheckDownloadUnitAndDependenciesAsync, then DownloadScenarioAndDependenciesAsync, then
 * LoadScenarioAndAvatarAsync. A PlayerPrefs key "DLC_" plus the unit ID marks a finished download:
 * it is written after all three stages pass and deleted by ClearCache. The static avatar fields
 * record loaded avatars so they can be released later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AddressablesManager
{
    /// <summary>
    /// Holds the avatar most recently loaded by LoadAvatarAsync with user set to true.
    /// UnloadUserAvatar and ClearCache release it and set it back to null.
    /// </summary>
    private static GameObject userAvatarObj;
    /// <summary>
    /// Collects every avatar loaded for a scenario cast. UnloadUserAvatar checks this list so it
    /// does not release a user avatar that a scenario also uses.
    /// </summary>
    private static List<GameObject> scenarioAvatars = new List<GameObject>();

    public static string catalogURL;

    /// <summary>
    /// Result of every async operation here. The meaning of passed depends on the caller: in
    /// CheckDownloadUnitAndDependenciesAsync, true means a download is still needed.
    /// </summary>
    public class AddressableStatus
    {
        public string message;
        public bool passed;

        public AddressableStatus(string mess, bool status)
        {
            message = mess;
            passed = status;
        }
    }

    /// <summary>
    /// Runs as a coroutine, so it must be started with StartCoroutine or yielded. The null catalog
    /// list asks Addressables to update every catalog, and true lets it release the handle by
    /// itself.
    /// </summary>
    public static IEnumerator LoadCatalog()
    {
        BSLogger.Log("Updating catalog", BSLogger.LogClassification.Info);
        AsyncOperationHandle<List<IResourceLocator>> updateHandle = Addressables.UpdateCatalogs(null, true);
        yield return updateHandle;
        BSLogger.Log("Updating catalog Complete", BSLogger.LogClassification.Info);
    }

    /// <summary>
    /// Checks the scenario first, then the scenes, then the avatars, and stops at the first stage
    /// that still has bytes to fetch. A stage with nothing left to fetch has its percentage set to
    /// 1.
    /// </summary>
    public static async Task<AddressableStatus> CheckDownloadUnitAndDependenciesAsync(UnitInfo unitInfo)
    {
        // The downloaded flag depends only on the PlayerPrefs marker, not on what is in the cache.
        unitInfo.downloaded = PlayerPrefs.HasKey("DLC_" + unitInfo.ID);

        var getScenarioDownloadSize = Addressables.GetDownloadSizeAsync(unitInfo.scenarioAddressable);
        await getScenarioDownloadSize.Task;
        if (getScenarioDownloadSize.Result == 0)
        {
            unitInfo.scenarioDownloadPercentage = 1f;
        }
        else
        {
            // Resets the unit's progress before reporting that a download is needed, so the UI
            // does not show a stage as done when the cache lacks part of it.
            unitInfo.ResetDownloadStatus();
            Addressables.Release(getScenarioDownloadSize);
            return new AddressableStatus("Download needed", true);
        }
        Addressables.Release(getScenarioDownloadSize);

        var getScenesDownloadSize = Addressables.GetDownloadSizeAsync(unitInfo.scenes);
        await getScenesDownloadSize.Task;
        if (getScenesDownloadSize.Result == 0)
        {
            unitInfo.sceneDownloadPercentage = 1f;
        }
        else
        {
            unitInfo.ResetDownloadStatus();
            Addressables.Release(getScenesDownloadSize);
            return new AddressableStatus("Download needed", true);
        }
        Addressables.Release(getScenesDownloadSize);

        // Looks up the cast's avatar bank names as asset references and asks for the download size
        // of the whole list in one call.
        var avatarReferences = Singleton<AvatarManager>.Instance.avatarBank.GetAvatarReferencesFromStrings(unitInfo.castAvatars);
        var getAvatarDownloadSize = Addressables.GetDownloadSizeAsync(avatarReferences);
        await getAvatarDownloadSize.Task;
        if (getAvatarDownloadSize.Result == 0)
        {
            unitInfo.avatarDownloadPercentage = 1f;
        }
        else
        {
            unitInfo.ResetDownloadStatus();
            Addressables.Release(getAvatarDownloadSize);
            return new AddressableStatus("Download needed", true);
        }
        Addressables.Release(getAvatarDownloadSize);

        // Reaching this point means all three sizes were zero, so passed is false.
        return new AddressableStatus("Download not needed", false);
    }

    /// <summary>
    /// Downloads in a fixed order: the scenario, then the scenes, then the avatars. The DLC marker
    /// is written only after all three succeed, so a failure in any stage leaves the unit marked as
    /// not downloaded.
    /// </summary>
    public static async Task<AddressableStatus> DownloadScenarioAndDependenciesAsync(UnitInfo unitInfo)
    {
        var getScenarioDownloadSize = Addressables.GetDownloadSizeAsync(unitInfo.scenarioAddressable);
        await getScenarioDownloadSize.Task;
        if (getScenarioDownloadSize.Result == 0)
        {
            unitInfo.scenarioDownloadPercentage = 1f;
            BSLogger.Log(unitInfo.ID + " already downloaded and in the cache", BSLogger.LogClassification.Info);
        }
        else
        {
            // Passing false for auto-release keeps the handle alive, so its Status can be polled
            // in the loop. The handle must then be released by hand on both the success and
            // failure paths.
            AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(unitInfo.scenarioAddressable, false);
            // Polls about every millisecond and copies the library's download percentage into the
            // unit until the operation leaves the None status.
            while (downloadHandle.Status == AsyncOperationStatus.None)
            {
                unitInfo.scenarioDownloadPercentage = downloadHandle.GetDownloadStatus().Percent;
                await Task.Delay(1);
            }

            if (downloadHandle.Status == AsyncOperationStatus.Failed)
            {
                // Sets the progress back to zero so the UI does not show a partial download.
                unitInfo.scenarioDownloadPercentage = 0f;
                Addressables.Release(downloadHandle);
                return new AddressableStatus("Scenario failed to download", false);
            }
            Addressables.Release(downloadHandle);
        }
        Addressables.Release(getScenarioDownloadSize);

        // Set to 1 in both branches, because the last value polled can be below 1 when the
        // operation finishes.
        unitInfo.scenarioDownloadPercentage = 1f;
        BSLogger.Log("Download complete of scenario: " + unitInfo.ID, BSLogger.LogClassification.Info);

        AddressableStatus sceneStatus = await DownloadScenesAsync(unitInfo);
        if (!sceneStatus.passed)
            return new AddressableStatus(sceneStatus.message, false);
        BSLogger.Log("All scenes downloaded", BSLogger.LogClassification.Info);

        AddressableStatus avatarStatus = await DownloadAvatarsAsync(unitInfo);
        if (!avatarStatus.passed)
            return new AddressableStatus(avatarStatus.message, false);
        BSLogger.Log("All Avatars downloaded", BSLogger.LogClassification.Info);

        PlayerPrefs.SetString("DLC_" + unitInfo.ID, "loaded");
        unitInfo.downloaded = true;
        return new AddressableStatus("Complete", true);
    }

    public static async Task<AddressableStatus> DownloadScenesAsync(UnitInfo unitInfo)
    {
        // Units that use dynamic staging skip scene downloads here and are reported as complete
        // straight away.
        if (unitInfo.usesDynamicStaging)
        {
            unitInfo.sceneDownloadPercentage = 1f;
            return new AddressableStatus("complete", true);
        }

        // Each scene takes an equal share of the progress bar, whatever its size.
        for (int i = 0; i < unitInfo.scenes.Count; i++)
        {
            AssetReference scene = unitInfo.scenes[i];
            var getSceneDownloadSize = Addressables.GetDownloadSizeAsync(scene);
            await getSceneDownloadSize.Task;
            if (getSceneDownloadSize.Result == 0)
            {
                // A scene already in the cache moves progress to the end of its share. For
                // example, with 4 scenes, a cached scene at index 1 sets 2/4 = 0.5.
                unitInfo.sceneDownloadPercentage = (float)(i + 1) / unitInfo.scenes.Count;
                BSLogger.Log("Scene: " + scene + " already loaded", BSLogger.LogClassification.Info);
                Addressables.Release(getSceneDownloadSize);
            }
            else
            {
                Addressables.Release(getSceneDownloadSize);
                AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(scene, false);
                // Progress is measured from the value reached before this scene. For example, with
                // 4 scenes, a start of 0.25 and the scene half downloaded gives 0.25 + 0.5/4 =
                // 0.375.
                float startPercentage = unitInfo.sceneDownloadPercentage;
                while (downloadHandle.Status == AsyncOperationStatus.None)
                {
                    unitInfo.sceneDownloadPercentage = startPercentage + downloadHandle.GetDownloadStatus().Percent / unitInfo.scenes.Count;
                    await Task.Delay(1);
                }

                if (downloadHandle.Status == AsyncOperationStatus.Failed)
                {
                    // A failure clears the whole scene progress, not just this scene's share, and
                    // stops before the remaining scenes.
                    unitInfo.sceneDownloadPercentage = 0f;
                    Addressables.Release(downloadHandle);
                    return new AddressableStatus("Scenes failed to download", false);
                }

                BSLogger.Log("Downloaded scene: " + scene, BSLogger.LogClassification.Info);
                Addressables.Release(downloadHandle);
            }
        }

        unitInfo.sceneDownloadPercentage = 1f;
        return new AddressableStatus("complete", true);
    }

    public static async Task<AddressableStatus> DownloadAvatarsAsync(UnitInfo unitInfo)
    {
        // As with scenes, dynamic staging skips avatar downloads and reports them as complete.
        if (unitInfo.usesDynamicStaging)
        {
            unitInfo.avatarDownloadPercentage = 1f;
            return new AddressableStatus("complete", true);
        }

        // The avatar list is resolved again here from the cast names rather than reused from the
        // download check.
        List<AssetReference> avatarsToDownload = Singleton<AvatarManager>.Instance.avatarBank.GetAvatarReferencesFromStrings(unitInfo.castAvatars);
        for (int i = 0; i < avatarsToDownload.Count; i++)
        {
            AssetReference avatar = avatarsToDownload[i];
            var getAvatarDownloadSize = Addressables.GetDownloadSizeAsync(avatar);
            await getAvatarDownloadSize.Task;
            if (getAvatarDownloadSize.Result == 0)
            {
                unitInfo.avatarDownloadPercentage = (float)(i + 1) / avatarsToDownload.Count;
                Addressables.Release(getAvatarDownloadSize);
            }
            else
            {
                Addressables.Release(getAvatarDownloadSize);
                AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(avatar, false);
                float startPercentage = unitInfo.avatarDownloadPercentage;
                while (downloadHandle.Status == AsyncOperationStatus.None)
                {
                    // Uses the same share formula as the scenes: the value before this avatar plus
                    // its own percentage divided by the number of avatars.
                    unitInfo.avatarDownloadPercentage = startPercentage + downloadHandle.GetDownloadStatus().Percent / avatarsToDownload.Count;
                    await Task.Delay(1);
                }

                if (downloadHandle.Status == AsyncOperationStatus.Failed)
                {
                    unitInfo.avatarDownloadPercentage = 0f;
                    Addressables.Release(downloadHandle);
                    return new AddressableStatus("Avatars failed to download", false);
                }

                BSLogger.Log("Downloaded avatar: " + avatar, BSLogger.LogClassification.Info);
                Addressables.Release(downloadHandle);
            }
        }

        unitInfo.avatarDownloadPercentage = 1f;
        return new AddressableStatus("complete", true);
    }

    /// <summary>
    /// Loads the scenario asset into unitInfo.scenario, then loads each avatar in the cast group
    /// for the current language into memory. Any avatar that fails to load undoes the whole load.
    /// </summary>
    public static async Task<AddressableStatus> LoadScenarioAndAvatarAsync(UnitInfo unitInfo)
    {
        BSLogger.Log("Loading scenario: " + unitInfo.ID, BSLogger.LogClassification.Info);
        // An empty or invalid reference fails here before Addressables is asked to load anything.
        if (!unitInfo.scenarioAddressable.RuntimeKeyIsValid())
            return new AddressableStatus("Failed because no addressable was found for unit info", false);

        AsyncOperationHandle<Scenario> scenarioLoader = Addressables.LoadAssetAsync<Scenario>(unitInfo.scenarioAddressable);
        // Waits by polling until the handle reports it is done or at full progress.
        while (scenarioLoader.PercentComplete < 1f && !scenarioLoader.IsDone)
            await Task.Delay(1);

        if (scenarioLoader.Status == AsyncOperationStatus.Succeeded)
            unitInfo.scenario = scenarioLoader.Result;
        else
            return new AddressableStatus("Failed to load the scenario addressable", false);

        // A scenario with no cast groups counts as a success with no avatars loaded.
        if (unitInfo.scenario.castGroups.Length == 0)
            return new AddressableStatus("Successfully loaded scenario (no avatars): " + unitInfo.ID, true);

        // Uses the cast group whose language code matches the app's current language and falls
        // back to the first group. The result is null only if that first entry is null.
        Scenario.CastGroup castGroup = Array.Find(unitInfo.scenario.castGroups, x => x.languageCode == AppSettings.CurrentLanguageCode)
                                       ?? unitInfo.scenario.castGroups[0];
        if (castGroup == null)
        {
            Addressables.Release(unitInfo.scenario);
            return new AddressableStatus("Failed because could not find current language code cast", false);
        }

        foreach (CastMember castMember in castGroup.cast)
        {
            // This is an exact string comparison that includes the asterisk. That bank ID is
            // skipped and its avatar is not loaded here.
            if (castMember.bankID == "User_Twin_Avatar*")
                continue;

            // Passing false files the avatar under scenarioAvatars instead of replacing the user
            // avatar.
            AddressableStatus avatarStatus = await LoadAvatarAsync(castMember.bankID, false);
            if (!avatarStatus.passed)
            {
                // UnloadScenario releases every avatar that cannot be a user avatar and every
                // unit's scenario, not only the ones loaded by this call.
                UnloadScenario();
                return new AddressableStatus(castMember.bankID + " could not be loaded", false);
            }
        }

        return new AddressableStatus("Successfully loaded scenario: " + unitInfo.ID, true);
    }

    /// <summary>
    /// Looks up the avatar in the bank by ID and loads its prefab. By default it is stored as the
    /// user avatar; with user set to false it is added to scenarioAvatars.
    /// </summary>
    public static async Task<AddressableStatus> LoadAvatarAsync(string avatarName, bool user = true)
    {
        AvatarBank.AvatarInfo avatarInfo = Singleton<AvatarManager>.Instance.avatarBank.GetAvatarInfoByID(avatarName);
        if (avatarInfo == null)
            return new AddressableStatus("Could not find avatar with name: " + avatarName + " in the bank", false);

        if (!avatarInfo.avatarAddressableReference.RuntimeKeyIsValid())
            return new AddressableStatus(avatarName + " has no addressable attached in tha avatar bank", false);

        AsyncOperationHandle<GameObject> avatarLoader = Addressables.LoadAssetAsync<GameObject>(avatarInfo.avatarAddressableReference);
        // The task is awaited first. The polling loop after it only logs status every 25 ms if the
        // handle still reports it is not done.
        await avatarLoader.Task;
        while (avatarLoader.PercentComplete < 1f && !avatarLoader.IsDone)
        {
            BSLogger.Log("Loading avatar: " + avatarName + " - " + avatarLoader.Status + " - " + avatarLoader.PercentComplete, BSLogger.LogClassification.Info);
            await Task.Delay(25);
        }

        if (avatarLoader.Status == AsyncOperationStatus.Succeeded)
        {
            // The loaded prefab is also stored on the bank entry, where UnloadScenario later
            // releases it.
            avatarInfo.loadedAvatar = avatarLoader.Result;
            if (user)
                userAvatarObj = avatarInfo.loadedAvatar;
            else
                scenarioAvatars.Add(avatarLoader.Result);
        }
        else
        {
            return new AddressableStatus("Failed to load avatar: " + avatarName, false);
        }

        return new AddressableStatus("Successfully loaded avatar: " + avatarName, true);
    }

    /// <summary>
    /// Downloads a single scene by environment bank ID, without a size check and without reporting
    /// progress. An ID not in the bank fails before any network call.
    /// </summary>
    public static async Task<AddressableStatus> DownloadSceneBasicAync(string environmentBankID)
    {
        AssetReference scene = Singleton<EnvironmentManager>.Instance.environmentBank.GetSceneReference(environmentBankID);
        if (scene == null)
            return new AddressableStatus("ERROR: " + environmentBankID + " NOT FOUND in the EnvironmentBank.asset", false);

        AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(scene, false);
        while (downloadHandle.Status == AsyncOperationStatus.None)
            await Task.Delay(1);

        if (downloadHandle.Status == AsyncOperationStatus.Failed)
        {
            Addressables.Release(downloadHandle);
            return new AddressableStatus("Scenes failed to download", false);
        }

        BSLogger.Log("Downloaded scene: " + scene, BSLogger.LogClassification.Info);
        Addressables.Release(downloadHandle);
        return new AddressableStatus("complete", true);
    }

    public static async Task<AddressableStatus> DownloadAvatarsBasicAsync(string avatarBankID)
    {
        // The null-conditional turns an unknown bank ID into a null reference, which the next
        // check reports as an error.
        AssetReference avatarReference = Singleton<AvatarManager>.Instance.avatarBank.GetAvatarInfoByID(avatarBankID)?.avatarAddressableReference;
        if (avatarReference == null)
            return new AddressableStatus("ERROR: " + avatarBankID + " NOT FOUND in the AvatarBank.asset", false);

        AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(avatarReference, false);
        while (downloadHandle.Status == AsyncOperationStatus.None)
            await Task.Delay(1);

        if (downloadHandle.Status == AsyncOperationStatus.Failed)
        {
            Addressables.Release(downloadHandle);
            return new AddressableStatus("Avatars failed to download", false);
        }

        BSLogger.Log("Downloaded avatar: " + avatarBankID, BSLogger.LogClassification.Info);
        Addressables.Release(downloadHandle);
        return new AddressableStatus("complete", true);
    }

    /// <summary>
    /// Releases scenario content for every unit and every avatar bank entry, then asks Unity to
    /// unload assets that nothing references any more.
    /// </summary>
    public static void UnloadScenario()
    {
        foreach (AvatarBank.AvatarInfo avatarInfo in Singleton<AvatarManager>.Instance.avatarBank.avatarInfos)
        {
            // Avatars flagged canBeUser stay loaded, so a possible user avatar survives a scenario
            // unload.
            if (!avatarInfo.canBeUser)
            {
                Addressables.Release(avatarInfo.loadedAvatar);
                avatarInfo.loadedAvatar = null;
            }
        }

        foreach (UnitInfo unit in Singleton<ScenarioManager>.Instance.Manifest.units)
        {
            Addressables.Release(unit.scenario);
            unit.scenario = null;
        }

        Resources.UnloadUnusedAssets();
    }

    public static void UnloadUserAvatar()
    {
        // Compares object references to find whether the user avatar is also one of the scenario
        // avatars. It is released only if it is not.
        GameObject usedInScenario = Array.Find(scenarioAvatars.ToArray(), x => x == userAvatarObj);
        if (usedInScenario == null && userAvatarObj != null)
        {
            Addressables.Release(userAvatarObj);
            userAvatarObj = null;
        }
    }

    /// <summary>
    /// Empties Unity's asset bundle cache, clears the Addressables dependency cache for units that
    /// are downloaded or downloading, and resets every unit's download state.
    /// </summary>
    public static void ClearCache()
    {
        Caching.ClearCache();
        Resources.UnloadUnusedAssets();

        foreach (UnitInfo unit in Singleton<ScenarioManager>.Instance.Manifest.units)
        {
            // Only units that are downloaded or in progress have their handles released and their
            // caches cleared.
            if (unit.isDownloaded() || unit.isDownloading())
            {
                if (unit.scenario != null)
                {
                    Addressables.Release(unit.scenario);
                    Addressables.ClearDependencyCacheAsync(unit.scenarioAddressable);
                    unit.ResetDownloadStatus();
                }

                foreach (AssetReference scene in unit.scenes)
                {
                    // Releasing an invalid scene reference is skipped, so only scenes that hold a
                    // loaded asset are released.
                    if (scene.IsValid())
                    {
                        scene.ReleaseAsset();
                        Addressables.ClearDependencyCacheAsync(scene);
                    }
                }
            }

            // Runs for every unit in the manifest, so no unit stays marked as downloaded after the
            // cache is cleared.
            PlayerPrefs.DeleteKey("DLC_" + unit.ID);
            unit.downloaded = false;
        }

        if (userAvatarObj != null)
        {
            Addressables.Release(userAvatarObj);
            userAvatarObj = null;
        }

        BSLogger.Log("Cleared addressables cache", BSLogger.LogClassification.Info);
    }
}
