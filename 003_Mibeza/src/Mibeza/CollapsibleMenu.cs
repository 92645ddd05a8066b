/*
 * Drives a slide-out menu whose buttons close it and then open an ApplicationUI panel or run a
 * MenuActions step. Which buttons appear depends on whether the step sequencer is inside content.
 * They are refreshed on every graph count change and each time the menu opens, and that same event
 * also closes any open panel. Each frame Update syncs the menu button with
 * ApplicationUI.allowUIMenus. While the menu is open inside a module, Update also recomputes which
 * in-module buttons can be pressed from pause state and journal or checkpoint availability.
 */
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Mibeza
{
    public class CollapsibleMenu : MonoBehaviour
    {
        /// <summary>
        /// Receives the "Open" and "Close" triggers; the open flag tracks state apart from the
        /// animation.
        /// </summary>
        [SerializeField] private Animator collapsibleMenuAnimator;

        [SerializeField] private Button menuButton;

        [Header("Buttons inside module")] [SerializeField]
        private Button journalButton;

        [SerializeField] private Button checkpointsButton;
        [SerializeField] private Button leaveButton;
        [SerializeField] private Button skipSubgraphButton;
        
        [Header("Buttons outside module")] [SerializeField] private Button settingsButton;
        [SerializeField] private Button profileButton;
        [SerializeField] private Button avatarButton;
        [SerializeField] private Button skipInductionButton;
        [SerializeField] private Button quitButton;
        [SerializeField] private Button pincodeButton;

        [Header("Buttons inside and outside module")] [SerializeField]
        private Button debugButton;

        [SerializeField] private Button accessibilityButton;

        /// <summary>
        /// Values serialized under the name "opened" still load into this field.
        /// </summary>
        [HideInInspector,FormerlySerializedAs("opened")] public bool open;

        private ApplicationUI applicationUI;

        // Component state
        private bool insideModule;
        private bool insideInduction;

        public delegate void MenuChangeState();

        public event MenuChangeState onMenuOpen;
        public event MenuChangeState onMenuClose;

        private void Awake()
        {
            // Looked up in Awake so the Start listeners and the graph-count handlers can use it.
            applicationUI = FindObjectOfType<ApplicationUI>();
            if (Singleton<StepSequencer>.Instance)
            {
                // Without a sequencer, neither handler is attached, and buttons are set only when
                // OpenMenu runs.
                Singleton<StepSequencer>.Instance.OnGraphCountChange += ChangeButtonsActiveState;
            }

            if (Singleton<StepSequencer>.Instance)
            {
                Singleton<StepSequencer>.Instance.OnGraphCountChange += CloseCurrentlyOpenPanel;
            }

            menuButton.gameObject.SetActive(ApplicationUI.allowUIMenus);
        }

        private void Start()
        {
            // Most listeners close the menu before opening a panel, so the menu is closed by the
            // time the panel appears.
            menuButton.onClick.AddListener(ToggleMenu);
            journalButton.onClick.AddListener(CloseMenu);
            checkpointsButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.Checkpoints);
            });

            settingsButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.Settings);
            });

            profileButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.UserProfile);
            });

            avatarButton?.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.AvatarSelection);
            });

            quitButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.QuitApp);
            });

            pincodeButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.Pincode);
            });

            leaveButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.LeaveModule);
            });

            skipInductionButton.onClick.AddListener(() =>
            {
                MenuActions.SkipOrQuitModule();
                CloseMenu();
            });
            
            skipSubgraphButton.onClick.AddListener(() =>
            {
                CloseMenu();
                MenuActions.Skip();
            });

            debugButton?.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.Debug);
            });

            accessibilityButton.onClick.AddListener(() =>
            {
                CloseMenu();
                applicationUI.OpenPanel(ApplicationUI.PanelType.Accessibility);
            });
        }

        /// <summary>
        /// A named method lets OnDestroy remove the same handler; an inline lambda could not be
        /// unsubscribed.
        /// </summary>
        private void CloseCurrentlyOpenPanel()
        {
            applicationUI.CloseCurrentlyOpenPanel();
        }

        private void ToggleMenu()
        {
            if (open)
            {
                CloseMenu();
            }
            else
            {
                OpenMenu();
            }
        }

        /// <summary>
        /// The early return stops onMenuClose and the "Close" trigger from firing when the menu is
        /// already closed, for example when the journal button is clicked.
        /// </summary>
        public void CloseMenu()
        {
            if (open == false)
            {
                return;
            }

            onMenuClose?.Invoke();
            collapsibleMenuAnimator.SetTrigger("Close");
            open = false;
        }

        /// <summary>
        /// A hard pause blocks opening entirely; button states are recomputed before onMenuOpen
        /// fires, so listeners see the current layout.
        /// </summary>
        public void OpenMenu()
        {
            if (AppSettings.HardPaused)
            {
                return;
            }

            ChangeButtonsActiveState();
            open = true;
            onMenuOpen?.Invoke();
            collapsibleMenuAnimator.SetTrigger("Open");
        }

        void Update()
        {
            menuButton.gameObject.SetActive(ApplicationUI.allowUIMenus);

            if (!insideModule || !open)
            {
                return;
            }

            if (insideInduction)
            {
                // Pressing skip needs a non-blank avatar name; ChangeButtonsActiveState resets
                // this to false.
                skipInductionButton.interactable =
                    !Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName().IsNullOrWhitespace();
            }

            // && binds tighter than ||, so this reads (allowed and not soft-paused) or a panel is
            // open. Example: allowed, soft-paused and no panel open gives false, disabling
            // journal, checkpoints and leave.
            var canInteractWithInduction = AppSettings.SoftPauseAllowed && !AppSettings.SoftPaused ||
                                           applicationUI.CheckIfAnyPanelIsOpen();
            journalButton.interactable = canInteractWithInduction && PDAManager.IsJournalAvailable();
            // The scenario check relies on Unity's object-to-bool conversion, so a missing
            // scenario makes the button non-interactable.
            checkpointsButton.interactable = canInteractWithInduction && Singleton<ScenarioManager>.Instance.CurrentScenario
                                             && Singleton<ScenarioManager>.Instance.CurrentScenario
                                                 .HasCheckpoints(true);
            leaveButton.interactable = canInteractWithInduction;
        }

        void ChangeButtonsActiveState()
        {
            insideModule = Singleton<StepSequencer>.Instance.InsideContent();
            // && short-circuits, so GetUnitInfoByID runs only when a current scenario exists.
            insideInduction = Singleton<ScenarioManager>.Instance.CurrentScenario &&
                              Singleton<ScenarioManager>.Instance
                                  .GetUnitInfoByID(Singleton<ScenarioManager>.Instance.CurrentScenario.ID)
                                  .isOnboardingUnit;

            leaveButton.gameObject.SetActive(insideModule);
            journalButton.gameObject.SetActive(insideModule);
            // Inside a module, checkpoints are hidden once a course is selected, and skip-subgraph
            // follows the current graph's allowToSkipGraph.
            checkpointsButton.gameObject.SetActive(insideModule && !ContentTracker.courseSelected);
            skipSubgraphButton.gameObject.SetActive(insideModule && Singleton<StepSequencer>.Instance.currentGraph.allowToSkipGraph);
            settingsButton.gameObject.SetActive(!insideModule);
            // Outside a module, settings, quit, pincode and accessibility always show, and profile
            // shows only outside demo mode. The avatar button is always hidden, and the debug
            // button follows developerMode wherever the user is.
            profileButton.gameObject.SetActive(!AppSettings.DemoMode && !insideModule);
            avatarButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(!insideModule);
            pincodeButton.gameObject.SetActive(!insideModule);
            skipInductionButton.interactable = false;
            skipInductionButton.gameObject.SetActive(insideInduction);
            accessibilityButton.gameObject.SetActive(!insideModule);
            debugButton.gameObject.SetActive(ConfigManager.GetBool("developerMode"));
        }

        void OnDestroy()
        {
            // The guard covers a sequencer that no longer exists when this object is destroyed.
            if (Singleton<StepSequencer>.Instance)
            {
                Singleton<StepSequencer>.Instance.OnGraphCountChange -= ChangeButtonsActiveState;
            }

            if (Singleton<StepSequencer>.Instance)
            {
                Singleton<StepSequencer>.Instance.OnGraphCountChange -= CloseCurrentlyOpenPanel;
            }
        }
    }
}
