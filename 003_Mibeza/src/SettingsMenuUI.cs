/*
 * Runs the settings dialog: it loads language, usage mode, microphone and voice recognition values
 * from ConfigManager into local fields, lets the user change them, and writes them back only when
 * Apply is pressed. Init reloads everything from config, so Cancel and each Show throw away
 * unapplied edits, unless Show is returning from the privacy info screen. The language and usage
 * mode buttons cycle through fixed option arrays, and the microphone button cycles through the
 * system's devices. Apply may also reset the license and restart the app, or reload the current
 * step sequence when the language changed. The license button only arms that reset, which takes
 * effect on Apply.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Mibeza;
using Mibeza.Audio;
using Mibeza.Utility;
using Mibeza.UI;
using TMPro;

public class SettingsMenuUI : DialogUI
{
    [SerializeField]
    private DialogUI privacyInfoUI;

    [Space]
    [SerializeField]
    private Toggle voiceToggle;

    [Space]
    [SerializeField]
    private Button languageButton;

    [SerializeField]
    private Button usageModeButton;

    [SerializeField]
    private Button checkForUpdateButton;

    [SerializeField]
    private Button microphoneButton;

    [FormerlySerializedAs("closeButton")]
    [SerializeField]
    private Button cancelButton;

    [SerializeField]
    private Button applyButton;

    [SerializeField]
    private Button backButton;

    [Space]
    [SerializeField]
    private TextMeshProUGUI privacyMessage;

    [FormerlySerializedAs("disableMessage")]
    [SerializeField]
    [Space]
    private GameObject disabledView;

    [FormerlySerializedAs("content")]
    [SerializeField]
    private GameObject enabledView;

    [Space]
    [SerializeField]
    private Button licenseButton;

    [SerializeField]
    private TMP_Text licenseHeader;

    [SerializeField]
    private GameObject licenseMessage;

    [Space]
    [Header("Columns")]
    [SerializeField]
    private GameObject userSettings;

    [SerializeField]
    private GameObject systemSettings;

    private PrivacyMode privacyMode;
    private string languageCode;
    private string usageMode;
    private bool reactivate = false;
    private string initLanguageCode;
    private bool sharedDevice = true;
    private bool restartRequired;
    private bool restartUIRequired;

    private bool inInfoScreen;

    private ApplicationUI applicationUI;

    private int currentMicrophoneDeviceIndex = 0;

    private const string DEVICE_STRING_ID = "device";
    private const string USAGEMODE_SHARED1 = "shared1";
    private const string USAGEMODE_PERSONAL = "personal";

    /// <summary>
    /// The first entry is the personal mode, and ApplySettings chooses the persistent layer by
    /// comparing against that value.
    /// </summary>
    private readonly string[] usageModeOptions = { USAGEMODE_PERSONAL, "shared1", "shared2" };

    /// <summary>
    /// Returns the option after current, wrapping around, so for usage modes shared2 becomes
    /// personal via (2 + 1) % 3 = 0. An empty current, or one not in the array (IndexOf gives -1),
    /// yields the first option.
    /// </summary>
    static string NextInArray(string[] options, string current)
    {
        if (current == "")
        {
            return options[0];
        }
        else
        {
            int index = Array.IndexOf(options, current);
            index = (index + 1) % options.Length;
            return options[index];
        }
    }

    string[] languageOptions;
    void EnumerateLanguageOptions()
    {
        var codes = Locales.GetSupportedLanguageCodes();

        languageOptions = new string[codes.Length + 1];
        // Slot 0 holds the device marker, which stands for no stored language; ApplySettings
        // unsets languageCode when it is chosen.
        languageOptions[0] = DEVICE_STRING_ID;
        Array.Copy(codes, 0, languageOptions, 1, codes.Length);
    }

    void Start()
    {
        EnumerateLanguageOptions();

        applicationUI = UnityEngine.Object.FindObjectOfType<ApplicationUI>();

        cancelButton.onClick.AddListener(() =>
        {
            // Cancel reloads the stored values so the discarded edits do not remain in the fields.
            Init();
            Hide(() =>
            {
                onComplete?.Invoke();
            });
        });

        languageButton.onClick.AddListener(() =>
        {
            languageCode = NextInArray(languageOptions, languageCode);
            SetLanguageButtonText(languageCode);
        });

        usageModeButton.onClick.AddListener(() =>
        {
            usageMode = NextInArray(usageModeOptions, usageMode);
            SetUsageButtonText(usageMode);
        });

        applyButton.onClick.AddListener(() =>
        {
            ApplySettings();

            // Starts the restart before hiding, on ApplicationUI, which stays active when this
            // dialog hides; onComplete still runs once the dialog has hidden.
            if (restartRequired)
            {
                applicationUI.StartCoroutine(RestartAppCR());
            }

            Hide(() =>
            {
                onComplete?.Invoke();
                if (restartUIRequired)
                {
                    StepSequencer.Instance.ReloadCurrentSequence();
                }
            });
        });

        privacyInfoUI.GetComponentInChildren<Button>(true).onClick.AddListener(() =>
        {
            privacyInfoUI.Hide(() =>
            {
                // Closing the privacy info returns to the settings panel and replays the voice
                // toggle's state, because RefreshToggles drives its animator.
                applicationUI.OpenPanel(ApplicationUI.PanelType.Settings);
                inInfoScreen = false;
                RefreshToggles();
            });
        });
        
        licenseButton.onClick.AddListener(() =>
        {
            // This only arms the reset; the cache clear, license reset and restart happen in
            // ApplySettings and the apply button's handler.
            reactivate = true;
            licenseButton.interactable = !reactivate;
            licenseMessage.SetActive(reactivate);
        });

        checkForUpdateButton.onClick.AddListener(() =>
        {
            SystemUIManager.Show(SystemUIManager.UIType.Standard,
                new SystemUIManager.PopupOptions(Localisation.GetText("WARNING", true), Localisation.GetText("updateWarning", true),
                                                                    Localisation.GetText("YES", true), Localisation.GetText("NO", true), ""), 0f, (x) =>
                    {
                        // Only a result of 0 starts the check, which loads the catalog, rechecks
                        // each unlocked unit and then restarts the app.
                        if (x == 0)
                            StartCoroutine(CheckForUpdatesCR());
                    });
        });

        backButton.onClick.AddListener(() =>
        {
            Hide(() =>
            {
                onComplete?.Invoke();
            });
        });

        microphoneButton.onClick.AddListener(() =>
        {
            currentMicrophoneDeviceIndex++;
            // Wraps to the first device after the last one. Init leaves this button interactable
            // only when there are two or more devices.
            if(currentMicrophoneDeviceIndex >= Microphone.devices.Length)
            {
                currentMicrophoneDeviceIndex = 0;
            }
            SetMicrophoneDeviceText(Microphone.devices[currentMicrophoneDeviceIndex]);
        });

        Init();
    }

    private IEnumerator CheckForUpdatesCR()
    {
        // After the catalog loads, each unlocked unit's download status is reset and checked in
        // turn, and the app restarts once all are done.
        yield return AddressablesManager.LoadCatalog();
        foreach (var unit in ScenarioManager.Instance.GetUnlockedUnits())
        {
            unit.ResetDownloadStatus();
            yield return AddressablesManager.CheckDownloadUnitAndDependenciesAsync(unit);
        }
        StartCoroutine(RestartAppCR());
    }

    private void UpdatePrivacyInfoUI()
    {
        string details = "";
        details += voiceToggle.isOn ? Localisation.GetText("settings/voiceRecognitionOn", true) : Localisation.GetText("settings/voiceRecognitionOff", true);
        details += "<br><br>";
        details += Localisation.GetText("settings/moreInfo", true);
        details = details.FormatLinks();
        privacyInfoUI.gameObject.SetText("Info", details);
    }

    private IEnumerator RestartAppCR()
    {
        // Waits for the fade-out to finish before unpausing, unloading the session and restarting.
        ScreenFade.Active.FadeOut(0.5f, null, true);
        yield return new WaitUntil(() => !ScreenFade.Active.Fading);
        AppSettings.SoftPaused = false;
        ScenarioManager.Instance.UnloadCurrentSession();
        ApplicationLauncher.RestartApp();
    }

    public override void Show(Action onComplete = null)
    {
        // Returning from the privacy info screen keeps the edits in progress instead of reloading
        // them from config.
        if (!inInfoScreen)
        {
            Init();
        }

        // While inside content, the settings are replaced by the disabled view.
        if (StepSequencer.Instance.InsideContent())
        {
            enabledView.SetActive(false);
            disabledView.SetActive(true);
        }
        else
        {
            enabledView.SetActive(true);
            disabledView.SetActive(false);
        }

        base.Show(onComplete);
        RefreshToggles();
    }

    public void ClosePrivacyPanel()
    {
        privacyInfoUI.Hide();
        inInfoScreen = false;
    }

    public void Init()
    {
        inInfoScreen = false;

        languageCode = ConfigManager.Get("languageCode");
        // initLanguageCode keeps the loaded value so ApplySettings can tell whether the language
        // changed and the sequence needs reloading.
        initLanguageCode = languageCode = string.IsNullOrEmpty(languageCode) ? DEVICE_STRING_ID : languageCode;

        usageMode = ConfigManager.Get("privacy/usageMode");

        if (string.IsNullOrEmpty(usageMode))
        {
            // Migration from old data format
            if (ConfigManager.GetBool("privacy/sharedDevice"))
            {
                usageMode = USAGEMODE_SHARED1;
            }
            else
            {
                usageMode = USAGEMODE_PERSONAL;
            }
        }

        string defaultMic = ConfigManager.Get("defaultMicrophone");
        if (defaultMic != null)
        {
            // A stored microphone that is no longer present gives -1, so the index falls back to 0
            // and the first device is selected right away.
            currentMicrophoneDeviceIndex = Array.IndexOf(Microphone.devices, defaultMic);
            if (currentMicrophoneDeviceIndex < 0)
            {
                currentMicrophoneDeviceIndex = 0;
                if (Microphone.devices.Length > 0)
                    BSMicrophone.Instance.Device = Microphone.devices[0];
            }
        }
        else
        {
            currentMicrophoneDeviceIndex = 0;
        }
        if (Microphone.devices != null && Microphone.devices.Length > 0)
        {
            SetMicrophoneDeviceText(Microphone.devices[currentMicrophoneDeviceIndex]);
        }
        microphoneButton.interactable = Microphone.devices.Length > 1;

        reactivate = false;
        restartRequired = false;

        sharedDevice = AppSettings.SharedDevice;

        bool allowUserOverride = ConfigManager.GetBool("privacy/allowUserOverride");
        CanvasGroup usersCanvasGroup = userSettings.GetComponent<CanvasGroup>();
        // Without user override, the user column is dimmed to 25% alpha and blocked, and the voice
        // toggle and usage button are locked as well.
        if (allowUserOverride)
        {
            usersCanvasGroup.alpha = 1f;
            usersCanvasGroup.interactable = true;
        }
        else
        {
            usersCanvasGroup.alpha = 0.25f;
            usersCanvasGroup.interactable = false;
        }
        voiceToggle.interactable = allowUserOverride;
        usageModeButton.interactable = allowUserOverride;

        voiceToggle.isOn = ConfigManager.GetBool("privacy/voiceRecognition");

        RefreshToggles();
        SetLanguageButtonText(languageCode);
        SetUsageButtonText(usageMode);

        // The privacy message is shown exactly when the user column is locked.
        privacyMessage.gameObject.SetActive(!allowUserOverride);

        licenseButton.interactable = true;
        licenseMessage.SetActive(false);
    }

    void SetMicrophoneDeviceText(string device)
    {
        microphoneButton.GetComponentInChildren<TextMeshProUGUI>().text = device;
    }

    void SetLanguageButtonText(string languageCode)
    {
        languageButton.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText($"settings/locales/{languageCode}", true);
    }

    void SetUsageButtonText(string usageMode)
    {
        usageModeButton.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText($"settings/autoLogout/{usageMode}", true);
    }

    public void ToggleSetting(Toggle toggle)
    {
        var animator = toggle.GetComponent<Animator>();
        animator.SetTrigger(toggle.isOn ? "toggleOn" : "toggleOff");
        animator.SetBool("isOn", toggle.isOn);

        // The speech control warning appears only when the voice toggle is off, this dialog is
        // active, the toggle is editable and speechControl is enabled in config. RefreshToggles,
        // called from Init, can also reach this path.
        if (toggle == voiceToggle && !toggle.isOn && gameObject.activeSelf && toggle.interactable && ConfigManager.GetBool("speechControl"))
        {
            VoiceToggleWarning();
        }
    }

    public void VoiceToggleWarning()
    {
        SystemUIManager.Show(SystemUIManager.UIType.Standard,
        new SystemUIManager.PopupOptions("", Localisation.GetText("settings/speechControl/warning", true), Localisation.GetText("OK", true), "", ""));
    }

    void RefreshToggles()
    {
        ToggleSetting(voiceToggle);
    }

    public void ApplySettings()
    {
        // A personal usage mode writes to the persistent config layer; either shared mode writes to
        // the volatile layer, which is not saved.
        var layer = usageMode == USAGEMODE_PERSONAL ? ConfigManager.Layer.Persistent : ConfigManager.Layer.Volatile;
        if (reactivate)
        {
            AddressablesManager.ClearCache();
            // Arming a reset marks that a restart is needed, and the apply button starts it after
            // this method returns.
            restartRequired = true;
        }

        if (Microphone.devices != null && Microphone.devices.Length > 0)
        {
            // The chosen microphone is applied to BSMicrophone before the reset branch, so it
            // takes effect even when the config writes below are skipped.
            BSMicrophone.Instance.Device = Microphone.devices[currentMicrophoneDeviceIndex];
        }

        // Handle the VC reset special case first so we can abort
        if (reactivate)
        {
            // Returns before any config write, save or metadata report, and restartUIRequired
            // keeps its previous value.
            LicenseManager.Instance.Reset();
            return;
        }

        // Every value is first written to the volatile layer regardless of usage mode, then
        // written again to the mode's layer below.
        var permanentLayer = ConfigManager.Layer.Volatile;
        if (languageCode != DEVICE_STRING_ID)
            ConfigManager.Set("languageCode", languageCode, permanentLayer);
        else
            ConfigManager.Unset("languageCode", permanentLayer);
        ConfigManager.SetBool("privacy/voiceRecognition", voiceToggle.isOn, permanentLayer);
        ConfigManager.Set("privacy/usageMode", usageMode, permanentLayer);

        if (Microphone.devices != null && Microphone.devices.Length > 0)
        {
            ConfigManager.Set("defaultMicrophone", Microphone.devices[currentMicrophoneDeviceIndex], permanentLayer);
        }

        if (languageCode != DEVICE_STRING_ID)
            ConfigManager.Set("languageCode", languageCode, layer);
        else
            ConfigManager.Unset("languageCode", layer);
        // Applied after both languageCode writes above.
        Localisation.SetLanguage(AppSettings.CurrentLanguageCode);

        ConfigManager.SetBool("privacy/voiceRecognition", voiceToggle.isOn, layer);
        // Usage mode always goes to the persistent layer, even in a shared mode, unlike the other
        // settings.
        ConfigManager.Set("privacy/usageMode", usageMode, ConfigManager.Layer.Persistent);

        if (Microphone.devices != null && Microphone.devices.Length > 0)
        {
            ConfigManager.Set("defaultMicrophone", Microphone.devices[currentMicrophoneDeviceIndex], layer);
        }

        // Saves the persistent layer; in shared modes, the usage mode is the only value this call
        // changed there.
        ConfigManager.SavePersistent();

        // If the dialog loaded the device marker and another code is applied, this gives true, and
        // the apply button then reloads the current sequence after hiding.
        restartUIRequired = initLanguageCode != languageCode;

        // Reports the applied values as user metadata; the microphone is reported only when a
        // device exists.
        DashboardReporter.SetUserMetadata("App Language", languageCode);
        DashboardReporter.SetUserMetadata("User Type", usageMode);
        if (Microphone.devices != null && Microphone.devices.Length > 0)
        {
            DashboardReporter.SetUserMetadata("Microphone ID", Microphone.devices[currentMicrophoneDeviceIndex]);
        }
        DashboardReporter.SetUserMetadata("Speech Recognition", voiceToggle.isOn.ToString());
    }
}
