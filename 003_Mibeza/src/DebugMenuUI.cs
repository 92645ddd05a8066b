/*
 * Debug dialog that shows all stored logs and lets a developer unlock content and switch overlays,
 * onboarding, a terminal and conversation flags through the debug mode controller. Each OnEnable
 * clears old listeners, sets every toggle from the current state and then adds fresh listeners;
 * closing the dialog hides it and removes them again through onComplete. Toggle listeners ignore
 * the new value and call the controller's toggle methods, so the switches stay in step with the
 * controller only because InitToggles first copies the real state into them.
 */
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuUI : DialogUI
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Transform subMenuParent;

    [SerializeField]
    private DebugDisplayLogPanel logger;

    [SerializeField]
    private Button unlockCheckpointButton;

    [SerializeField]
    private Button unlockUnitsButton;

    [SerializeField]
    private Toggle infoToggle;

    [SerializeField]
    private Toggle videoInfoToggle;

    [SerializeField]
    private Toggle llmToggle;

    [SerializeField]
    private Toggle feedbackToggle;

    [SerializeField]
    private Toggle shortcutOverlayToggle;

    [SerializeField]
    private Toggle conversationDebugFlagsToggle;

    [SerializeField]
    private Toggle onboardingToggle;

    [SerializeField]
    private Toggle terminalToggle;

    private DebugModeController debugModeController;

    /// <summary>
    /// Shows all logs on every open and adds listeners again, after removing those of the last
    /// open: ApplicationUI closes the panel with Hide alone, which leaves them.
    /// </summary>
    public override void OnEnable()
    {
        debugModeController = Singleton<DebugModeController>.Instance;

        logger.AddText(DebugLogFormatter.FormatLogs(BSLogger.GetAllLogs()));
        logger.gameObject.SetActive(true);
        RemoveListeners();
        // InitToggles runs after RemoveListeners and before SetupEventListeners, so setting isOn
        // there fires no handler; in the other order each change would call a controller toggle
        // and flip the state it was just read from.
        InitToggles();
        SetupEventListeners();
    }

    private void SetupEventListeners()
    {
        // Added on every open; the close button invokes it after Hide, so the listeners added
        // below are removed.
        onComplete += () =>
        {
            RemoveListeners();
        };

        closeButton.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                onComplete?.Invoke();
            });
        });

        unlockCheckpointButton.onClick.AddListener(() =>
        {
            debugModeController.UnlockAllCheckpoints();
        });

        unlockUnitsButton.onClick.AddListener(() =>
        {
            debugModeController.UnlockAllUnits();
        });

        infoToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleInfoOverlay();
        });

        videoInfoToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleVideoOverlay();
        });

        llmToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleLLMOverlay();
        });

        shortcutOverlayToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleShortcutOverlay();
        });

        onboardingToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleOnboarding();
        });

        terminalToggle.onValueChanged.AddListener((newValue) =>
        {
            debugModeController.ToggleTerminal();
        });

        conversationDebugFlagsToggle.onValueChanged.AddListener(newValue =>
        {
        debugModeController.ToggleConversationFlags();
        });
    }

    private void InitToggles()
    {
        // Each toggle's isOn is read from what it controls, then ToggleSetting makes its animator
        // show that state. Onboarding is on while the profile has not completed onboarding, the
        // terminal is on while its overlay is not closed, and conversation flags come from config,
        // false when unset.
        infoToggle.isOn = debugModeController.currentInfoOverlay.activeSelf;
        ToggleSetting(infoToggle);

        videoInfoToggle.isOn = debugModeController.videoInfoOverlay.activeSelf;
        ToggleSetting(videoInfoToggle);

        llmToggle.isOn = debugModeController.LLMOverlay.activeSelf;
        ToggleSetting(llmToggle);

        shortcutOverlayToggle.isOn = debugModeController.shortcutOverlay.activeSelf;
        ToggleSetting(shortcutOverlayToggle);

        onboardingToggle.isOn = !Singleton<UserProfileManager>.Instance.userProfile.completedOnboarding;
        ToggleSetting(onboardingToggle);

        terminalToggle.isOn = !debugModeController.terminalOverlay.IsClosed;
        ToggleSetting(terminalToggle);

        conversationDebugFlagsToggle.isOn = ConfigManager.GetBool("conversationDebugFlags", false);
        ToggleSetting(conversationDebugFlagsToggle);
    }

    public void RemoveListeners()
    {
        // Clears every runtime listener on these controls, including any added outside
        // SetupEventListeners.
        closeButton.onClick.RemoveAllListeners();
        unlockCheckpointButton.onClick.RemoveAllListeners();
        unlockUnitsButton.onClick.RemoveAllListeners();
        infoToggle.onValueChanged.RemoveAllListeners();
        videoInfoToggle.onValueChanged.RemoveAllListeners();
        llmToggle.onValueChanged.RemoveAllListeners();
        shortcutOverlayToggle.onValueChanged.RemoveAllListeners();
        onboardingToggle.onValueChanged.RemoveAllListeners();
        terminalToggle.onValueChanged.RemoveAllListeners();
        conversationDebugFlagsToggle.onValueChanged.RemoveAllListeners();
    }

    public void ToggleSetting(Toggle toggle)
    {
        // Needs an Animator on the toggle's object. Both the trigger and the isOn bool come from
        // the toggle's current value, so the animation matches the value already set.
        var anim = toggle.GetComponent<Animator>();
        anim.SetTrigger(toggle.isOn ? "toggleOn" : "toggleOff");
        anim.SetBool("isOn", toggle.isOn ? true : false);
    }
}
