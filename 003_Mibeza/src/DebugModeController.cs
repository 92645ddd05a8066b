/*
 * Debug-mode singleton that feeds Unity's log stream into BSLogger while it is enabled, hides its
 * overlays after the first frame and registers console commands with the CommandTerminal shell.
 * Every command has a parameterless public overload that passes null to its CommandArg[] version,
 * so the same action can be called from code, UI events or the terminal. Most commands either
 * toggle an overlay GameObject or flip a key in ConfigManager's Volatile layer and log the result
 * through BSLogger. Commands guarded by Confirmation run straight away, because it returns true
 * for every call.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mibeza;
using CommandTerminal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class DebugModeController : Mibeza.Utility.Singleton<DebugModeController>
{
    public GameObject currentInfoOverlay;
    public GameObject videoInfoOverlay;
    public GameObject shortcutOverlay;
    public GameObject LLMOverlay;
    public Terminal terminalOverlay;

    /// <summary>
    /// Adding the handler here and removing it in OnDisable keeps exactly one subscription while
    /// the component is active, so the raw buffer only fills during that time.
    /// </summary>
    void OnEnable()
    {
        // Subscribe to unity's logging so we have all logs for copy-pasting
        Application.logMessageReceived += BSLogger.HandleRawLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= BSLogger.HandleRawLog;
    }

    IEnumerator Start()
    {
        // Waiting until the end of the first frame lets other objects finish their own setup
        // before the overlays are touched and commands are registered.
        yield return new WaitForEndOfFrame(); // Wait for everything to be ready before setting up overlays
        SetupOverlays();
        SetupTermainlCommands();
    }

    /// <summary>
    /// Each entry maps the name typed in the terminal to the CommandArg[] overload and allows no
    /// arguments. RemoveCountdown has no entry, so it can only be called directly.
    /// </summary>
    void SetupTermainlCommands()
    {
        Terminal.Shell.AddCommand(
            name: "ResetApp",
            proc: ResetApp,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Reset the app as you would via settings menu");

        Terminal.Shell.AddCommand(
            name: "ShowDebugMenu",
            proc: ShowDebugMenu,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Shows the debug menu");

        Terminal.Shell.AddCommand(
            name: "ToggleTerminal",
            proc: ToggleTerminal,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the terminal overlay UI");

        Terminal.Shell.AddCommand(
            name: "ToggleInfoOverlay",
            proc: ToggleInfoOverlay,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Enables info overlay UI");

        Terminal.Shell.AddCommand(
            name: "ToggleShortcutOverlay",
            proc: ToggleShortcutOverlay,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the shortcut overlay UI");

        Terminal.Shell.AddCommand(
            name: "ToggleLLMOverlay",
            proc: ToggleLLMOverlay,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the LLM overlay UI");

        Terminal.Shell.AddCommand(
            name: "ToggleVideoOverlay",
            proc: ToggleVideoOverlay,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the video overlay UI");

        Terminal.Shell.AddCommand(
            name: "UnlockAllUnits",
            proc: UnlockAllUnits,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Unlocks all units in the app");
            
        Terminal.Shell.AddCommand(
            name: "UnlockAllCheckpoints",
            proc: UnlockAllCheckpoints,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Unlocks all checkpoints in the app");

        Terminal.Shell.AddCommand(
            name: "ToggleOnboarding",
            proc: ToggleOnboarding,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the onboarding UI");

        Terminal.Shell.AddCommand(
            name: "ToggleConversationFlags",
            proc: ToggleConversationFlags,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the conversation flags UI");


        Terminal.Shell.AddCommand(
            name: "DeleteAllPlayerPrefs",
            proc: DeleteAllPlayerPrefs,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Enables info overlay UI");

        Terminal.Shell.AddCommand(
            name: "DeleteAllPersistantData",
            proc: DeleteAllPersistantData,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Deletes all persistant data from the app");

        Terminal.Shell.AddCommand(
            name: "ToggleAIEnabledConfig",
            proc: ToggleAIEnabledConfig,
            minArgCount: 0,
            maxArgCount: 0,
            help: "Toggles the AIEnabled config");
    }

    void SetupOverlays()
    {
        currentInfoOverlay.SetActive(false);
        shortcutOverlay.SetActive(false);
        LLMOverlay.SetActive(false);
        videoInfoOverlay.SetActive(true);

        // The second block sets the final state: all four overlays start hidden.
        currentInfoOverlay.SetActive(false);
        shortcutOverlay.SetActive(false);
        videoInfoOverlay.SetActive(false);
        LLMOverlay.SetActive(false);
    }

    public void ResetApp()
    {
        ResetApp(null);
    }

    // Resets app
    public void ResetApp(CommandArg[] args)
    {
        AddressablesManager.ClearCache();
        Mibeza.Utility.Singleton<Mibeza.LicenseManager>.Instance.Reset();
        AppSettings.SoftPaused = false;
        Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.UnloadCurrentSession();
        ApplicationLauncher.RestartApp();
    }

    public void ShowDebugMenu()
    {
        ShowDebugMenu(null);
    }

    public void ShowDebugMenu(CommandArg[] args)
    {
        // The UI is looked up at call time. If no ApplicationUI is loaded, nothing happens.
        var ui = FindObjectOfType<ApplicationUI>();
        if (ui != null)
        {
            ui.debugPopup.Show(null);
        }
    }

    public void ToggleTerminal()
    {
        ToggleTerminal(null);
    }

    // Toggles the terminal overlay UI
    public void ToggleTerminal(CommandArg[] args)
    {
        // A closed terminal opens at the small size, and any other state closes it.
        terminalOverlay.SetState(terminalOverlay.IsClosed ? TerminalState.OpenSmall : TerminalState.Close);
        terminalOverlay.initial_open = true;
    }

    public void ToggleShortcutOverlay()
    {
        ToggleShortcutOverlay(null);
    }

    // Toggles the Shortcut overlay UI
    public void ToggleShortcutOverlay(CommandArg[] args)
    {
        // Toggling uses activeSelf, so an overlay under an inactive parent stays invisible even
        // after being switched on.
        shortcutOverlay.SetActive(!shortcutOverlay.activeSelf);
    }

    public void ToggleLLMOverlay()
    {
        ToggleLLMOverlay(null);
    }

    // Toggles the LLM overlay UI
    public void ToggleLLMOverlay(CommandArg[] args)
    {
        LLMOverlay.SetActive(!LLMOverlay.activeSelf);
    }

    public void ToggleVideoOverlay()
    {
        ToggleVideoOverlay(null);
    }

    // Toggles the Video overlay UI
    public void ToggleVideoOverlay(CommandArg[] args)
    {
        //toggle state of video overlay
        videoInfoOverlay.SetActive(!videoInfoOverlay.activeSelf);
    }

    public void ToggleInfoOverlay()
    {
        ToggleInfoOverlay(null);
    }

    // Toggles the current info overlay UI
    public void ToggleInfoOverlay(CommandArg[] args)
    {
        currentInfoOverlay.SetActive(!currentInfoOverlay.activeSelf);
    }
    
    public void UnlockAllUnits()
    {
        UnlockAllUnits(null);
    }

    /// <summary>
    /// Unlocks all units in the app.
    /// </summary>
    public void UnlockAllUnits(CommandArg[] args)
    {
        // Confirmation always answers true, so the unlock happens immediately.
        if (!Confirmation("Unlock All Units",
                          "Are you sure you want to unlock all units? This will unlock all units in the app.")) return;
        // The unlock is only a ConfigManager flag; whatever reads "unlockUnits" decides what
        // becomes available.
        ConfigManager.SetBool("unlockUnits", true, ConfigManager.Layer.Volatile, true);
        BSLogger.Log("UNLOCKED - All Units");
    }
    
    public void UnlockAllCheckpoints()
    {
        UnlockAllCheckpoints(null);
    }
    
    public void UnlockAllCheckpoints(CommandArg[] args)
    {
        if (!Confirmation("Unlock All Checkpoints",
                          "Are you sure you want to unlock all Checkpoints? This will unlock all checkpoints in the app.")) return;
        ConfigManager.SetBool("unlockCheckpoints", true, ConfigManager.Layer.Volatile, true);
        BSLogger.Log("UNLOCKED - All Checkpoints");
    }

    public void ToggleOnboarding()
    {
        ToggleOnboarding(null);
    }

    public void ToggleOnboarding(CommandArg[] args)
    {
        // Refused while StepSequencer reports being inside content, so the flag can only change
        // from the main menu.
        if (Mibeza.Utility.Singleton<Mibeza.StepSequencer>.Instance.InsideContent())
        {
            BSLogger.Log("This is only avaliable in the main menu");
            return;
        }

        // Only the in-memory profile field is flipped; nothing in this method saves the profile.
        bool current = Mibeza.Utility.Singleton<Mibeza.UserProfileManager>.Instance.userProfile.completedOnboarding;
        Mibeza.Utility.Singleton<Mibeza.UserProfileManager>.Instance.userProfile.completedOnboarding =
            !current;
        BSLogger.Log("Onboarding now: " + (!current).ToString());
    }

    public void DeleteAllPlayerPrefs()
    {
        DeleteAllPlayerPrefs(null);
    }

    public void DeleteAllPlayerPrefs(CommandArg[] args)
    {
        if (!Confirmation("Delete all player prefs",
                          "Are you sure you want to delete all player prefs? This will delete all saved data.")) return;
        // Wipes both the secure store and plain PlayerPrefs. Save then writes the emptied plain
        // store to disk at once instead of waiting for quit.
        SecurePlayerPrefs.DeleteAll();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        BSLogger.Log("Deleted all player prefs");
    }

    public void DeleteAllPersistantData()
    {
        DeleteAllPersistantData(null);
    }

    public void DeleteAllPersistantData(CommandArg[] args)
    {
        // Recursively deletes the whole persistentDataPath folder without confirmation.
        // Path.Combine with one argument returns the path unchanged, and Directory.Delete throws
        // if the folder is missing.
        Directory.Delete(Path.Combine(Application.persistentDataPath), true);
    }

    public void RemoveCountdown()
    {
        RemoveCountdown(null);
    }

    public void RemoveCountdown(CommandArg[] args)
    {
        // Only ever sets the flag to true; there is no command to turn it back off.
        ConfigManager.SetBool("hideCountdown", true, ConfigManager.Layer.Volatile, true);
    }

    public void ToggleConversationFlags()
    {
        ToggleConversationFlags(null);
    }

    public void ToggleConversationFlags(CommandArg[] args)
    {
        // A missing key reads as false, so the first call turns the flags on.
        bool on = ConfigManager.GetBool("conversationDebugFlags", false);
        ConfigManager.SetBool("conversationDebugFlags", !on, ConfigManager.Layer.Volatile, true);

        // When no ConversationSequence is in the scene the call is skipped, but the config value
        // has still changed.
        FindObjectOfType<ConversationSequence>()?.ToggleConversationDebugFlags(!on);

        BSLogger.Log("Conversation Debug Flags now: " + (!on).ToString());
    }
    
    public void ToggleAIEnabledConfig()
    {
        ToggleAIEnabledConfig(null);
    }


    public void ToggleAIEnabledConfig(CommandArg[] args)
    {
        bool on = ConfigManager.GetBool("privacy/AIEnabled", false);
        ConfigManager.SetBool("privacy/AIEnabled", !on, ConfigManager.Layer.Volatile, true);
        // Re-reads the key after writing, so the log shows what ConfigManager now returns rather
        // than the locally computed value.
        BSLogger.Log("AIEnabled config now: " + ConfigManager.GetBool("privacy/AIEnabled", false).ToString());
    }

    /// <summary>
    /// Returns true for every title and message, so each guarded command proceeds without asking.
    /// </summary>
    bool Confirmation(string title, string message)
    {
        return true;
    }
}
