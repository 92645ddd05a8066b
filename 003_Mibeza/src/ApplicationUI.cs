/*
 * Manages the application's popup panels so that only one is tracked as open at a time, with each
 * panel type linked to its PopupUI and to the open and close actions built in InitialisePanels.
 * OpenPanel does nothing if the requested panel is already visible. Otherwise a coroutine closes
 * the visible panel, waits 0.7 s, runs the new panel's open action and records it as the open
 * panel. While a panel is being swapped, the remainUnchanged flag makes SoftPause ignore every
 * call, so a swap never changes the soft-pause state. Panels are also opened in three other ways:
 * commands arrive through ICommand.Invoke after Awake registers this object, the back button opens
 * the VR menu in Update, and button listeners open panels. The static flags let other code read or
 * change journal and menu behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Windows;

public class ApplicationUI : MonoBehaviour, ICommand
{
    /// <summary>
    /// Each value has exactly one entry in uIPanels, added in InitialisePanels.
    /// </summary>
    public enum PanelType
    {
        LeaveModule,
        QuitApp,
        UserProfile,
        Journal,
        Checkpoints,
        AvatarSelection,
        Settings,
        VRMenu,
        PrivacyInfo,
        Debug,
        HardPause,
        Accessibility,
        Pincode,
    }

    /// <summary>
    /// Links a panel type to its popup and to the actions that open and close it. The actions may
    /// do more than show or hide, such as pausing, populating content or opening another panel.
    /// </summary>
    private class ApplicationUIPanel
    {
        public PanelType type;
        public PopupUI panel;
        public Action openAction;
        public Action closeAction;
        
        public ApplicationUIPanel(PanelType type, PopupUI panel, Action openAction, Action closeAction)
        {
            this.type = type;
            this.panel = panel;
            this.openAction = openAction;
            this.closeAction = closeAction;
        }
    }
    
    [Header("UI Panels")]
    public DialogUI confirmQuitPopup;
    public SettingsMenuUI settingsMenuUI;
    public DialogUI privacyInfoPopup;
    public DebugMenuUI debugPopup;
    public PopupUI hardPausePopup;
    public UserProfileMenuUI userProfileMenuUI;
    public AvatarSelectionUI avatarSelectionUI;
    public AccessibilityMenu accessibilityMenu;
    public PopupUI pincodePopupUI;
    public PopupUI checkpointPopupUI;
    public CheckpointSelectionUI checkpointSelectionUI;
    [FormerlySerializedAs("pdaBrowserPopup")] public DialogUI journalPopup;
    public DialogUI leaveModulePopup;
    [FormerlySerializedAs("pdaBrowser")] public JournalBrowserUI journalBrowserUI;
    public PauseMenuUI vrMenuUI;

    [Header("Buttons")]
    public Button quitConfirm;
    public Button quitCancel;
    public Button leaveConfirm;
    public Button leaveCancel;
    public Button userProfileChangeAvatar;

    /// <summary>
    /// When true, SoftPause ignores every call. OpenPanelCR sets it while one panel is swapped for
    /// another, and CloseCurrentlyOpenPanel clears it.
    /// </summary>
    private bool pauseHidden = true;
    private bool remainUnchanged = false;
    /// <summary>
    /// The panel most recently opened through OpenPanelCR. Closing a panel never clears this field,
    /// so code must check panel visibility to know whether the panel is really showing.
    /// </summary>
    private ApplicationUIPanel openPanel;
    private List<ApplicationUIPanel> uIPanels = new List<ApplicationUIPanel>();
    private ICommand commandReceiver;
    public static bool journalOpen = false;
    public static bool doNotPauseOnJournalOpen = false;
    public static bool allowUIMenus = false;

    public CheckpointSelectionUI GetCheckpointSelectionUI()
    {
        return checkpointSelectionUI;
    }

    public static event Action onCloseUI;

    /// <summary>
    /// A panel counts as open only if a panel has been recorded and its popup still reports itself
    /// visible.
    /// </summary>
    public bool CheckIfAnyPanelIsOpen()
    {
        if (openPanel == null) return false;
        return openPanel.panel.visible;
    }

    /// <summary>
    /// Setup must run in Awake so the panel list and button listeners exist before any command or
    /// OpenPanel call. GetPanelByType uses First, which throws if the list is empty.
    /// </summary>
    private void Awake()
    {
        commandReceiver = this;
        commandReceiver.RegisterCommandReceiver();
        
        SetupButtonsAndPanels();
        InitialisePanels();        
    }

    private void OnDestroy()
    {
        commandReceiver.UnregisterCommandReceiver();
    }

    private void InitialisePanels()
    {     
        // LeaveModule soft-pauses before showing. It resumes only in the Hide callback, so play
        // stays paused until the popup has finished hiding.
        uIPanels.Add(new ApplicationUIPanel(PanelType.LeaveModule, leaveModulePopup,
            () =>
            {
                SoftPause(true);
                leaveModulePopup.Show();
            },
            () =>
            {
                leaveModulePopup.Hide(() =>
                {
                    SoftPause(false);
                });
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.QuitApp, confirmQuitPopup,
            () =>
            {
                confirmQuitPopup.Show();
            },
            () =>
            {
                confirmQuitPopup.Hide();
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.UserProfile, userProfileMenuUI,
            () =>
            {
                userProfileMenuUI.Populate();
                userProfileMenuUI.Show();
            },
            () =>
            {
                userProfileMenuUI.Hide();
            }));

        // The journal skips pausing when doNotPauseOnJournalOpen is set. The flag is read
        // separately on open and on close, and on close play resumes only if it is still
        // soft-paused.
        uIPanels.Add(new ApplicationUIPanel(PanelType.Journal, journalPopup,
                        () =>
                        {
                            journalOpen = true;
                            if (!doNotPauseOnJournalOpen)
                            {
                                SoftPause(true);
                            }
                            // The journal browser page is refreshed in the Show callback, after
                            // the popup is shown.
                            journalPopup.Show(() => journalBrowserUI.UpdateTurnedPage());
                        },
                        () =>
                        {
                            journalOpen = false;
                            journalBrowserUI.Clear();
                            journalPopup.Hide(() =>
                            {
                                if (!doNotPauseOnJournalOpen && AppSettings.SoftPaused)
                                {
                                    SoftPause(false);
                                }
                            });
                        }));

        // Populates the list from the current scenario before pausing and showing. Closing goes
        // through checkpointSelectionUI.Press_CrossButton instead of hiding the popup here.
        uIPanels.Add(new ApplicationUIPanel(PanelType.Checkpoints, checkpointPopupUI,
            () =>
            {
                checkpointSelectionUI.Populate(ScenarioManager.Instance.CurrentScenario);
                SoftPause(true);
                checkpointPopupUI.Show();
            },
            () =>
            {
                checkpointSelectionUI.Press_CrossButton();
            }));

        // Closing avatar selection always reopens the user profile after the hide completes. This
        // also happens when the close is triggered by a switch to another panel or by
        // CloseCurrentlyOpenPanel.
        uIPanels.Add(new ApplicationUIPanel(PanelType.AvatarSelection, avatarSelectionUI.GetComponent<PopupUI>(),
            () =>
            {
                avatarSelectionUI.Populate(AvatarManager.Instance.AllowedUserAvatarsFromBank().ToArray());
                avatarSelectionUI.GetComponent<PopupUI>().Show();
            },
            () =>
            {
                avatarSelectionUI.GetComponent<PopupUI>().Hide(() =>
                {
                    avatarSelectionUI.CleanUp();
                    OpenPanel(PanelType.UserProfile);
                });
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.Settings, settingsMenuUI,
            () =>
            {
                settingsMenuUI.Show();
            },
            () =>
            {
                settingsMenuUI.ClosePrivacyPanel();
                settingsMenuUI.Hide();
            }));

        // The VR menu pauses and resumes only when StepSequencer reports that it is inside
        // content. The resume check is made again after the hide finishes.
        uIPanels.Add(new ApplicationUIPanel(PanelType.VRMenu, vrMenuUI,
            () =>
            {
                vrMenuUI.Show();
                if (StepSequencer.Instance.InsideContent())
                {
                    SoftPause(true);
                }                
            },
            () =>
            {
                vrMenuUI.Hide(() =>
                {
                    if (StepSequencer.Instance.InsideContent())
                    {
                        SoftPause(false);
                    }
                });
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.PrivacyInfo, privacyInfoPopup,
            () =>
            {
                privacyInfoPopup.Show();
            },
            () =>
            {
                privacyInfoPopup.Hide();
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.Debug, debugPopup,
            () =>
            {
                debugPopup.Show();
            },
            () =>
            {
                debugPopup.Hide();
            }));

        // Closing the hard-pause panel does not hide it here. It ends the hard pause through
        // PauseController instead.
        uIPanels.Add(new ApplicationUIPanel(PanelType.HardPause, hardPausePopup,
            () =>
            {
                hardPausePopup.Show();
            },
            () =>
            {
                PauseController.Instance.HardPause(false);
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.Accessibility, accessibilityMenu,
            () =>
            {
                accessibilityMenu.Show();
            },
            () =>
            {
                accessibilityMenu.Hide();
            }));

        uIPanels.Add(new ApplicationUIPanel(PanelType.Pincode, pincodePopupUI,
            () =>
            {
                pincodePopupUI.Show();
            },
            () =>
            {
                pincodePopupUI.Hide();
            }));
    }

    /// <summary>
    /// Every soft-pause change from this class goes through here, which lets remainUnchanged block
    /// pause changes while panels are being swapped.
    /// </summary>
    public void SoftPause(bool state)
    {
        if (remainUnchanged) return;
        MenuActions.SetSoftPauseState(state);        
    }

    //Opens a panel, any other opened panel will be closed. Returns false if the requested panel is already open, else true.
    public bool OpenPanel(PanelType type)
    {
        ApplicationUIPanel panelToOpen = GetPanelByType(type);

        if(openPanel == panelToOpen && openPanel.panel.Visible)
        {
            return false;
        }             
  
        StartCoroutine(OpenPanelCR(panelToOpen));
        return true;
    }

    /// <summary>
    /// During a swap remainUnchanged stays true until after the new open action has run. So both
    /// the old panel's resume and the new panel's pause are ignored, and the pause state is the
    /// same as before.
    /// </summary>
    private IEnumerator OpenPanelCR(ApplicationUIPanel panelToOpen)
    {
        if (openPanel != null && openPanel.panel.Visible)
        {
            remainUnchanged = true;
            openPanel.closeAction(); // Close all other open panels
            // A fixed 0.7 s delay separates closing the old panel from opening the new one. With
            // no visible panel, the new one opens in the same frame.
            yield return new WaitForSeconds(0.7f);
        }

        panelToOpen.openAction?.Invoke(); // Open the requested panel

        openPanel = panelToOpen;
        remainUnchanged = false;
    }

    /// <summary>
    /// onCloseUI is raised and remainUnchanged is reset even when no panel is visible.
    /// </summary>
    public void CloseCurrentlyOpenPanel()
    {
        if (openPanel != null && openPanel.panel.Visible)
        {
            openPanel.closeAction();
        }
        remainUnchanged = false;
        onCloseUI?.Invoke();
    }
    
    //Open a menu when pause button is pressed
    private void Update()
    {
        // The VR menu opens only if all of these hold: UI menus are allowed, soft pause is
        // allowed, the VR feature is on, and a back button went down this frame.
        if (allowUIMenus)
        {
            if (AppSettings.SoftPauseAllowed
                && AppSettings.Features.VR
                && PauseButtonTriggered())
            {
                OpenPanel(PanelType.VRMenu);
            }            
        }
    }
    
    private bool PauseButtonTriggered()
    {
        // If there is no current input source, the method returns false, so Update never opens the
        // menu without input.
        if (!BSInput.Current) return false;
        bool leftTriggered = BSInput.Current.GetDown(ButtonType.Back, HandType.Left);
        bool rightTriggered = BSInput.Current.GetDown(ButtonType.Back, HandType.Right);
        return leftTriggered || rightTriggered;
    }

    /// <summary>
    /// Runs the journal's close action directly, whichever panel is recorded as open and whether or
    /// not the journal is visible.
    /// </summary>
    public void CloseJournalPanel()
    {
        var panelToOpen = GetPanelByType(ApplicationUI.PanelType.Journal);
        panelToOpen.closeAction?.Invoke(); // Close the journal
        
        onCloseUI?.Invoke();
    }
    
    private ApplicationUIPanel GetPanelByType(PanelType type)
    {
        return uIPanels.First(panel => panel.type == type);
    }

    private void SetupButtonsAndPanels()
    {
        // Cancelling checkpoint selection hides the checkpoint popup and resumes play in the Hide
        // callback.
        checkpointSelectionUI.OnSelection(OnCheckpointSelected);
        checkpointSelectionUI.OnCancel(() =>
        {
            checkpointPopupUI.Hide(() =>
            {
                SoftPause(false);
            });
        });
       
        // Cancelling the quit dialog runs the dialog's own onComplete after the hide completes.
        quitCancel.onClick.AddListener(()=>confirmQuitPopup.Hide(() => confirmQuitPopup.onComplete?.Invoke()));
        quitConfirm.onClick.AddListener(() => ApplicationExtensions.Quit());

        leaveCancel.onClick.AddListener(() => leaveModulePopup.Hide(()=> SoftPause(false)));
        // Confirming leave runs LeaveModule only after the popup has finished hiding.
        leaveConfirm.onClick.AddListener(() => leaveModulePopup.Hide(()=> LeaveModule()));

        // The change-avatar button is optional, so the listener is attached only when the button
        // is assigned.
        userProfileChangeAvatar?.onClick.AddListener(() => { userProfileMenuUI.Hide(() => OpenPanel(PanelType.AvatarSelection)); });

        avatarSelectionUI.OnSelection(OnAvatarSelected);
        avatarSelectionUI.OnCancel(() =>
        { 
            OpenPanel(PanelType.UserProfile);
        });
    }

    /// <summary>
    /// After the popup hides, the method does the following in order: it stops the current
    /// sequence, restarts the scenario graph at the chosen checkpoint, drops progression
    /// subscriptions, silences every active avatar and sets it to idle, and re-embodies the user
    /// avatar if one exists. Then it resumes play and clears the checkpoint menu.
    /// </summary>
    private void OnCheckpointSelected(CheckpointNode checkpointNode)
    {
        checkpointPopupUI.Hide(() =>
        {
            Scenario scenario = ScenarioManager.Instance.CurrentScenario;
            
            StepSequencer.Instance?.AbortCurrentSequence();
            StepSequencer.Instance?.PopToTopOfStackAndPlay(scenario.graph, checkpointNode);
            
            ProgressionControls.UnsubscribeAll();

            var avatarMan = AvatarManager.Instance;            
            foreach (var activeAvatar in avatarMan.GetActiveAvatars(true)) 
            { 
                activeAvatar.Say(null);
                activeAvatar.SetToIdleAnimation();
            }

            Mibeza.Avatars.Avatar userAvatar = avatarMan.GetUserAvatar();
            if (userAvatar) PlayerRigManager.Instance.ActiveRig.SwitchToAvatarsPoV(userAvatar, PlayerRig.PoVMode.Embodied);

            SoftPause(false);
            checkpointSelectionUI.RemoveCheckpointsFromMenu();
        });
    }

    /// <summary>
    /// Ends the session without the flag passed as false, resets course selections, then aborts the
    /// sequence and pops back to the top of the step stack before resuming play.
    /// </summary>
    public void LeaveModule()
    {
        BSLogger.Log("User quit module\n\n", BSLogger.LogClassification.Step);
        
        ScenarioManager.Instance.LeaveCurrentSession(false);
        ContentTracker.openCourseOverview = false;
        ContentTracker.ResetSelections();

        StepSequencer.Instance.AbortCurrentSequence();
        StepSequencer.Instance.PopToTopOfStackAndPlay();

        ProgressionControls.UnsubscribeAll();
        SoftPause(false);
    }

    private void OnAvatarSelected(string avatar)
    {
        StartCoroutine(ChangeAvatarAndReOpenUserProfile(avatar));
    }

    /// <summary>
    /// CloseCurrentlyOpenPanel runs avatar selection's close action, which itself opens the user
    /// profile after hiding. The later OpenPanel call returns false if the profile is already
    /// visible by then.
    /// </summary>
    private IEnumerator ChangeAvatarAndReOpenUserProfile(string avatar)
    {
        CloseCurrentlyOpenPanel();
        yield return AvatarManager.Instance.ChangeUserAvatarCR(avatar);

        OpenPanel(PanelType.UserProfile);
    }
    
    /// <summary>
    /// Journal, Checkpoints and LeaveModule commands act only inside content, while QuitApp acts
    /// only outside it. The journal is opened through a PDAManager that is looked up at call time.
    /// </summary>
    public void Invoke(Command command)
    {
        switch (command)
        {
            case Command.CloseApplicationUIPanel:
                CloseCurrentlyOpenPanel();
                break;
            case Command.OpenVRMenu:
                OpenPanel(PanelType.VRMenu);
                break;
            case Command.OpenJournal:
                if (StepSequencer.Instance.InsideContent()) FindObjectOfType<PDAManager>().OpenJournalBrowser();
                break;
            case Command.OpenCheckpoints:
                if (StepSequencer.Instance.InsideContent()) OpenPanel(PanelType.Checkpoints);
                break;
            case Command.LeaveModule:
                if (StepSequencer.Instance.InsideContent()) OpenPanel(PanelType.LeaveModule);                
                break;
            case Command.QuitApp:
                if (!StepSequencer.Instance.InsideContent()) { OpenPanel(PanelType.QuitApp); }
                break;
        }
    }
}
