/*
 * Presents the accessibility settings as a paged dialog of toggles backed by ConfigManager. Init
 * reads each setting into its toggle and makes the toggles non-interactable when
 * privacy/allowUserOverride is false. Init runs again on every Show, so changes that were never
 * applied are reset when the dialog reopens. Apply runs ApplySettings as a coroutine, which writes
 * the toggles to config, pushes them to live systems, saves and then hides the dialog. Close
 * stores only the keyboard rebinds (outside VR) and hides. Toggle visuals are driven by Animators
 * and refreshed at the end of the frame whenever a pagination page appears.
 */
using UnityEngine;
using Mibeza.UI;
using UnityEngine.UI;
using System.Collections;
using System;
using Mibeza;

public class AccessibilityMenu : DialogUI
{
    [Header("Buttons")]
    [SerializeField] private Button closeButton;
    [SerializeField] private Button applyButton;

    [Header("General Panel")]
    [SerializeField] GameObject firstPanel;
    [SerializeField] private Toggle captionsToggle;
    [SerializeField] private Toggle captionsBackgroundToggle;
    [SerializeField] private Toggle captionsPrefixToggle;
    [SerializeField] private Toggle photosensitivityToggle;
    [SerializeField] private Toggle speechControlToggle;
    [SerializeField] private Toggle magnifierToggle;
    [SerializeField] private Toggle voiceAlternativeInputToggle;
    [SerializeField] private Toggle timeBasedAlternativeToggle;

    [Header("Mobility Panel")]
    [SerializeField] private Toggle HeadMovementToggle;
    [SerializeField] private Toggle HandMovementToggle;

    [Header("Keyboard control panel")]
    // keyboard control panel
    [SerializeField] private Toggle screenReaderToggle;
    [SerializeField] private GameObject rebindingUI;

    string usageMode;

    Pagination pagination;

    void Start()
    {
        Init();
        SetupPagination();

        // Closing writes no toggle state; only the keyboard binding overrides are persisted, and
        // only when VR is off.
        this.closeButton.onClick.AddListener(delegate
        {
            if (!AppSettings.Features.VR)
            {
                Mibeza.ConfigManager.Set("keyboardActionsRebind", InputSystem.GetKeyboardBindingOverridesAsJson(), Mibeza.ConfigManager.Layer.Persistent);
            }
           this.Hide(delegate
            {
                onComplete?.Invoke();
            });
        });

        // Hiding waits for ApplySettings to finish, which can include screen reader asset
        // downloads, so the dialog stays up until those complete.
        this.applyButton.onClick.AddListener(delegate
        {
            StartCoroutine(ApplySettings(delegate
            {
                this.Hide(delegate
                {
                    onComplete?.Invoke();
                });
            }));
        });

    }

    void Init()
    {
        // The rebinding UI starts hidden every time the menu initialises.
        rebindingUI?.SetActive(false);
        
        this.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        // When user override is not allowed, each toggle still shows its stored value but cannot
        // be changed.
        bool settingsAllowed = Mibeza.ConfigManager.GetBool("privacy/allowUserOverride");
        usageMode = Mibeza.ConfigManager.Get("privacy/usageMode");

        this.captionsToggle.interactable = settingsAllowed;
        this.captionsToggle.isOn = Mibeza.ConfigManager.GetBool("captionsEnabled");

        this.captionsBackgroundToggle.interactable = settingsAllowed;
        this.captionsBackgroundToggle.isOn = Mibeza.ConfigManager.GetBool("captionsBackground");

        this.captionsPrefixToggle.interactable = settingsAllowed;
        this.captionsPrefixToggle.isOn = Mibeza.ConfigManager.GetBool("captionsPrefix");

        this.photosensitivityToggle.interactable = settingsAllowed;
        this.photosensitivityToggle.isOn = Mibeza.ConfigManager.GetBool("photosensitivity");
        TransitionManager.UpdatePelnetroTransition();

        this.voiceAlternativeInputToggle.interactable = settingsAllowed;
        this.voiceAlternativeInputToggle.isOn = Mibeza.ConfigManager.GetBool("voiceAlternativeInput");

        this.speechControlToggle.interactable = settingsAllowed;
        this.speechControlToggle.isOn = Mibeza.ConfigManager.GetBool("speechControl");

        this.magnifierToggle.interactable = settingsAllowed;
        this.magnifierToggle.isOn = Mibeza.ConfigManager.GetBool("magnifier");

        this.timeBasedAlternativeToggle.interactable = settingsAllowed;
        this.timeBasedAlternativeToggle.isOn = Mibeza.ConfigManager.GetBool("timeBasedAlternative");

        // This runs outside VR only; in VR the screen reader toggle keeps whatever state it
        // already had.
        if (!AppSettings.Features.VR)
        {
            this.screenReaderToggle.interactable = settingsAllowed;
            this.screenReaderToggle.isOn = Mibeza.ConfigManager.GetBool("screenReader");
        };

        this.HeadMovementToggle.interactable = settingsAllowed;
        this.HeadMovementToggle.isOn = Mibeza.ConfigManager.GetBool("mobility/headMovement");
        this.HandMovementToggle.interactable = settingsAllowed;
        this.HandMovementToggle.isOn = Mibeza.ConfigManager.GetBool("mobility/handMovement");

        RefreshToggles();
    }

    public override void  Show(Action onComplete = null)
    {
        base.Show(onComplete);
        Init();
        RefreshToggles();
    }

    IEnumerator ApplySettings(Action onComplete = null)
    {
        // Every setting goes to the persistent layer; captionsEnabled is the only one also written
        // to the volatile layer.
        ConfigManager.Layer persistent = Mibeza.ConfigManager.Layer.Persistent;

        Mibeza.ConfigManager.SetBool("captionsEnabled", this.captionsToggle.isOn, Mibeza.ConfigManager.Layer.Volatile);
        Mibeza.ConfigManager.SetBool("captionsEnabled", this.captionsToggle.isOn, persistent);
        Mibeza.ConfigManager.SetBool("captionsBackground", this.captionsBackgroundToggle.isOn, persistent);
        Mibeza.ConfigManager.SetBool("captionsPrefix", this.captionsPrefixToggle.isOn, persistent);
        Mibeza.ConfigManager.SetBool("voiceAlternativeInput", this.voiceAlternativeInputToggle.isOn, persistent);
        if (!AppSettings.Features.VR)
        {
            Mibeza.ConfigManager.Set("keyboardActionsRebind", InputSystem.GetKeyboardBindingOverridesAsJson(), persistent);

            // Turning the screen reader on shows a loading popup and downloads the app-wide
            // assets, plus the current scenario's assets when StepSequencer reports being inside
            // content. The popup is hidden only after those downloads finish. Turning it off
            // clears the cached assets instead.
            if (this.screenReaderToggle.isOn)
            {
                SystemUIManager.Show(SystemUIManager.UIType.Loading, new SystemUIManager.PopupOptions("",Localisation.GetText("Downloading")), 0);
                yield return ScreenReaderAssetsHandler.DownloadScreenReaderAssetsForApp_CR();

                if (StepSequencer.Instance.InsideContent())
                {
                    yield return ScreenReaderAssetsHandler.DownloadScreenReaderAssetsForModule_CR(ScenarioManager.Instance.CurrentScenario);
                }
                SystemUIManager.Hide();
            }
            else
            {
                ScreenReaderAssetsHandler.ClearScreenReaderCache();
            }

            // The screenReader flag is stored only after the download or the cache clear has
            // completed.
            Mibeza.ConfigManager.SetBool("screenReader", this.screenReaderToggle.isOn, persistent);
        }
        Mibeza.ConfigManager.SetBool("speechControl", this.speechControlToggle.isOn, persistent);

       
        // Listeners get the new speech control state directly, after it has been stored.
        SpeechButtonController.ToggleSpeechControl?.Invoke(this.speechControlToggle.isOn);
        // The magnifier is switched using the value read back from config, so this SetBool must
        // come before the GetBool.
        Mibeza.ConfigManager.SetBool("magnifier", this.magnifierToggle.isOn, persistent);
        FindObjectOfType<Magnifier>()?.ToggleMagnifier(Mibeza.ConfigManager.GetBool("magnifier"));
        FindObjectOfType<ButtonLabelManager>()?.RefreshLabels();

        Mibeza.ConfigManager.SetBool("photosensitivity", this.photosensitivityToggle.isOn, persistent);
        TransitionManager.UpdatePelnetroTransition();
        Mibeza.ConfigManager.SetBool("timeBasedAlternative", this.timeBasedAlternativeToggle.isOn, persistent);

        Mibeza.ConfigManager.SetBool("mobility/headMovement", this.HeadMovementToggle.isOn, persistent);
        Mibeza.ConfigManager.SetBool("mobility/handMovement", this.HandMovementToggle.isOn, persistent);

        // Persistent values are flushed once, after every setting is written and before the
        // completion callback hides the dialog.
        Mibeza.ConfigManager.SavePersistent();
        onComplete?.Invoke();
    }

    void OnDestroy()
    {
        // Unity's null check also treats a destroyed Pagination as null, so the handler is removed
        // only from a live component.
        if (pagination)
        {
            pagination.onPageAppear -= RefreshToggles;
        }
    }

    void RefreshToggles()
    {
        StartCoroutine(RefreshTogglesCR());
    }

    IEnumerator RefreshTogglesCR()
    {
        // Waiting until the end of the frame means the animators are set after this frame's toggle
        // values and page changes.
        yield return new WaitForEndOfFrame();

        ToggleSetting(this.captionsToggle);
        ToggleSetting(this.captionsPrefixToggle);
        ToggleSetting(this.captionsBackgroundToggle);

        ToggleSetting(this.speechControlToggle);
        ToggleSetting(this.magnifierToggle);

        ToggleSetting(this.photosensitivityToggle);
        ToggleSetting(this.voiceAlternativeInputToggle);
        ToggleSetting(this.timeBasedAlternativeToggle);

        ToggleSetting(this.HeadMovementToggle);
        ToggleSetting(this.HandMovementToggle);

        // The screen reader toggle is refreshed in VR as well, even though Init does not set it
        // there.
        ToggleSetting(this.screenReaderToggle);
    }

    /// <summary>
    /// Each toggle must carry an Animator with toggleOn and toggleOff triggers and an isOn bool.
    /// The trigger plays the transition and the bool holds the resting state.
    /// </summary>
    public void ToggleSetting(Toggle toggle)
    {
        
        Animator anim = toggle.GetComponent<Animator>();
        anim.SetTrigger(toggle.isOn ? "toggleOn" : "toggleOff");
        anim.SetBool("isOn", (toggle.isOn ? true : false));
    }

    void SetupPagination()
    {
        // The pages are the siblings of firstPanel; all of them are hidden, and then only
        // firstPanel is shown as the starting page.
        Transform panelHolder = firstPanel.transform.parent;

        for (int i = 0; i < panelHolder.childCount; i++)
        {
            panelHolder.GetChild(i).gameObject.SetActive(false);
        }

        firstPanel.SetActive(true);

        pagination = GetComponentInChildren<Pagination>();
        // Subscribing before Setup means any page appearance raised during Setup also refreshes
        // the toggles; OnDestroy removes this handler.
        pagination.onPageAppear += RefreshToggles;
        pagination.Setup();
    }

}
