/*
 * Runs the content selection stage as a coroutine. It fades the screen in, shows the dialog and a
 * loading screen, fetches course or class assignments, initialises its managers and start panel,
 * downloads units not yet on the device, then shows warnings. It then loops each frame: whenever a
 * panel has been requested and the ActivitiesMachine is idle, it builds that panel from its prefab
 * and data. Panel handlers drive navigation through RequestPanel, SetPanelPageNumber and
 * HandleScenarioAssetsLoad, and the loop ends once SetLaunchParametersAndComplete sets
 * contentReadyToLaunch. HandleScenarioAssetsLoad settles the unit's language, then downloads or
 * loads its addressables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using Demigiant.DemiLib;
using DG.Tweening;
using I2.Loc;
using Microsoft.CognitiveServices.Speech;
using UnityEngine;
using Unity.Services.Core;

namespace Mibeza
{
    public class ContentSelectionSequence : Sequence
    {
        /// <summary>
        /// Lookup table from PanelType to prefab; GetPanelByType takes the first entry with a
        /// matching type.
        /// </summary>
        [Header("Panels")] 
        [SerializeField] private List<PanelSetup> panels = new List<PanelSetup>();
        [SerializeField] private Transform panelHolder;

        [SerializeField, Header("Other")]
        private DialogUI dialogUI;

        /// <summary>
        /// Faded in and out by SetLoadingScreen while assignments, downloads and scenario assets
        /// are fetched.
        /// </summary>
        [SerializeField] private CanvasGroup loadingPanel;

        /// <summary>
        /// Last page shown per panel, keyed by the panel type's name, so a panel reopens at the
        /// page it was left on while this sequence lives.
        /// </summary>
        [NonSerialized] public Dictionary<string, int> pagePanelMap = new Dictionary<string, int>();

        [Serializable]
        public class PanelSetup
        {
            public PanelType panelType;
            public GameObject panelPrefab;
        }

        private ActivitiesMachine activitiesMachine;
        private AzureSpeechRecognitionManager speechRecognitionManager;
        private UserProfileManager userProfileManager;
        private ScenarioManager scenarioManager;

        /// <summary>
        /// Polled by the TimelineCR loop; setting it true ends panel handling and hides the dialog.
        /// </summary>
        private bool contentReadyToLaunch;

        /// <summary>
        /// Chosen by SetupFirstPanel and also used by RequestPanel for the very first request.
        /// </summary>
        private PanelType startPanel;
        private PanelType requestedPanel;
        /// <summary>
        /// Type of the panel most recently built by the TimelineCR loop; CheckpointSelectorData
        /// receives it so the checkpoints panel knows which panel it was reached from.
        /// </summary>
        private PanelType previousPanel;
        /// <summary>
        /// Raised by RequestPanel and cleared only once the loop has built the requested panel.
        /// </summary>
        private bool newPanelRequested;
        /// <summary>
        /// Passed to ScenarioManager.SetLaunchSettings when the unit is launched.
        /// </summary>
        public bool playAllCheckpoints = false;

        private const string ID_RESETONSTARTOPTION_TEXT = "dialog/resetOnStartOption/text";
        private const string ID_RESETONCOMPLETEOPTION_TEXT = "dialog/resetOnCompleteOption/text";
        private const string ID_ANON_MODE_WARNING_TEXT = "dialog/anonymousModeWarning/text";
        private const string ID_RESUME = "resume";
        private const string ID_STARTFROMBEGINNING = "startFromBeginning";
        private const string ID_CONTINUE = "CONTINUE";
        private const string ID_SIGNOUT = "signout";

        public bool ContentReadyToLaunch
        {
            get => contentReadyToLaunch;
            set => contentReadyToLaunch = value;
        }

        /// <summary>
        /// True only when not in demo mode, the allowAnonymous config flag is false (its default
        /// when unset), and no user is signed in.
        /// </summary>
        public static bool ForceMibezaGoLogin { get => !AppSettings.DemoMode && !ConfigManager.GetBool("allowAnonymous", false) && !Singleton<UserProfileManager>.Instance.UserSignedIn; }

        private List<UnitInfo> availableUnits;

        /// <summary>
        /// While requestedPanel still equals None the argument is ignored and startPanel is used;
        /// later calls store the argument. The panel is built only after the running
        /// ActivitiesMachine finishes, so a second request before then overwrites the first.
        /// </summary>
        public void RequestPanel(PanelType panelType)
        {
            if (requestedPanel == PanelType.None)
            {
                requestedPanel = startPanel;
            }
            else
            {
                requestedPanel = panelType;
            }


            newPanelRequested = true;
        }

        /// <summary>
        /// Showing blocks application UI menus and fades in from alpha 0 over 0.1 s. Hiding waits
        /// 0.5 s, fades out over 0.2 s, then deactivates the panel and re-allows menus, so menus
        /// stay blocked for about 0.7 s after the call.
        /// </summary>
        public void SetLoadingScreen(bool state)
        {
            if (state)
            {
                ApplicationUI.allowUIMenus = false;
                loadingPanel.gameObject.SetActive(true);
                loadingPanel.alpha = 0f;
                loadingPanel.DOFade(1f, 0.1f);
            }
            else
            {
                loadingPanel.DOFade(0f, 0.2f).SetDelay(0.5f).OnComplete(() =>
                {
                    loadingPanel.gameObject.SetActive(false);
                    ApplicationUI.allowUIMenus = true;
                });
            }
        }

        /// <summary>
        /// Each call replaces activitiesMachine with a new instance. ResetLanguage runs after
        /// speechRecognitionManager is cached because it calls that manager's Init.
        /// </summary>
        private void Init()
        {
            this.activitiesMachine = new ActivitiesMachine();
            this.userProfileManager = Singleton<UserProfileManager>.Instance;
            this.scenarioManager = Singleton<ScenarioManager>.Instance;
            this.speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            contentReadyToLaunch = false;
            SetupFirstPanel();

            ResetLanguage();
        }

        private void SetupFirstPanel()
        {
            // Opening the course overview overrides the operation mode and starts at the units
            // panel.
            if (ContentTracker.openCourseOverview)
            {
                startPanel = PanelType.Units;
            }
            else
            {
                // An operation mode outside these three leaves startPanel at its previous value.
                switch (AppSettings.OperationMode)
                {
                    case OperationModes.Normal:
                        startPanel = PanelType.Categories;
                        break;
                    case OperationModes.Kiosk:
                        startPanel = PanelType.ModulesFlat;
                        break;
                    case OperationModes.Demo:
                        startPanel = PanelType.ModulesFlat;
                        break;
                }
            }

            RequestPanel(startPanel);
        }

        protected override IEnumerator TimelineCR()
        {
           
            // Hard pause is blocked for the whole selection stage and allowed again after the loop
            // ends.
            AppSettings.HardPauseAllowed = false;
            AppSettings.SoftPauseAllowed = true;

            // Fades in only when the screen is fully faded, so entering from an already visible
            // screen skips the fade.
            if (ScreenFade.Active.Amount == 1)
            {
                yield return ScreenFade.Active.FadeInCR(.5f);
            }

            //Reset
            ContentTracker.selectedCheckpoint = null;
            // Cleared so a checkpoint or customisation picked on an earlier visit does not carry
            // into this selection.
            ContentTracker.selectedCustomisationID = null;

            yield return dialogUI.ShowCR();

            SetLoadingScreen(true);
            yield return new WaitForSeconds(.2f);

            // Assignments are fetched before Init, and Init runs before the download check because
            // CheckForDownloadedContent uses scenarioManager, which Init caches.
            yield return GetClassAssignmentInfo();
            Init();
            yield return CheckForDownloadedContent();

            SetLoadingScreen(false);
            yield return new WaitForSeconds(.2f);
            // Warnings are skipped when going straight to the course overview.
            if (ContentTracker.openCourseOverview == false)
                CheckForWarnings();

            BSLogger.Log("Content Selection Sequence Ready");

            while (!contentReadyToLaunch)
            {
                // Only one panel runs at a time: a request made while the machine is running waits
                // here until it stops.
                if (newPanelRequested && !activitiesMachine.MachineRunning)
                {
                    var newPanel = GetPanelByType(requestedPanel);
                    // SetupPanelData reads previousPanel before it is updated below, so a
                    // checkpoints panel reached from Units gets Units as its previous panel.
                    var data = SetupPanelData(newPanel.panelType);
                    activitiesMachine.InitialiseMachine(newPanel.panelPrefab, data, panelHolder);
                    activitiesMachine.StartMachine();
                    previousPanel = newPanel.panelType;

                    newPanelRequested = false;
                }

                yield return null;
            }

            yield return dialogUI.HideCR();

            AppSettings.HardPauseAllowed = true;
            AppSettings.SoftPauseAllowed = true;
        }

        public void SetLaunchParametersAndComplete()
        {
            // cache current learning unit
            UnitInfo unitInfo = ContentTracker.currentUnitInfo;

            // The session is keyed by scenario ID, selected assignment ID and selected pathway
            // unit ID, so the same unit under another assignment maps to a different session.
            Session session = scenarioManager.GetSession(new LocalSessionID(unitInfo.scenario.ID, ContentTracker.selectedAssignmentID, ContentTracker.selectedUniquePathwayUnitID));

            // set multi-session parameters
            scenarioManager.SetLaunchSettings(unitInfo, ContentTracker.selectedCheckpoint, session, playAllCheckpoints, ContentTracker.restartUnit);

            // Ends the TimelineCR loop on its next frame.
            contentReadyToLaunch = true;
        }

        IEnumerator CheckForDownloadedContent()
        {
            UpdateAvailableContent();
            List<UnitInfo> units = ScenarioManager.Instance.GetAllUnits();
            // if any units are not downloaded, download them
            foreach (var unit in units)
            {
                // Units already downloading are skipped; each download is awaited in turn, so
                // units download one after another.
                if (!unit.isDownloaded() && !unit.isDownloading())
                {
                    yield return AddressablesManager.CheckDownloadUnitAndDependenciesAsync(unit);
                }
            }
        }

        IEnumerator GetClassAssignmentInfo()
        {
            // Any mode other than Class uses the courses API; the retrieved data is not read here.
            if(ContentTracker.UserContentMode != ContentTracker.Mode.Class)
            {
                var getCourses = AssignmentsAPI.GetCoursesAssignments();
                while (getCourses.IsCompleted == false)
                    yield return null;
            }
            else // Otherwise use the class API
            {
                var getCourses = AssignmentsAPI.GetClassAssignments(ContentTracker.ClassID);
                while (getCourses.IsCompleted == false)
                    yield return null;
            }
            
            // IsCompleted is also true for a faulted or cancelled task, so this flag is set
            // whatever the outcome.
            ContentTracker.courseRetrieved = true;
        }

        public void UpdateAvailableContent()
        {
            this.availableUnits = scenarioManager.GetAllUnits();
        }

        /// <summary>
        /// Returns null for None and for any panel type not listed. Only Modules, Units and
        /// Checkpoints carry selection state: the series ID, the course and assignment IDs, and the
        /// previous panel respectively.
        /// </summary>
        private ActivityData SetupPanelData(PanelType panelType)
        {
            ActivityData data = null;
            switch (panelType)
            { 
                case PanelType.Categories:
                    data = new CategorySelectorData();
                    break;
                case PanelType.Series:
                    data = new SeriesSelectorData(PanelType.Series);
                    break;
                case PanelType.Modules:
                    data = new ModuleSelectorData(PanelType.Modules)
                    {
                        seriesID = ContentTracker.selectedSeriesID
                    };
                    break;
                case PanelType.Courses:
                    data = new CourseSelectorData(PanelType.Courses);
                    break;
                case PanelType.Units:
                    data = new UnitSelectorData
                    {
                        courseID = ContentTracker.selectedCourseID,
                        assignmentID = ContentTracker.selectedAssignmentID
                    };
                    break;
                case PanelType.Exercises:
                    data = new ExerciseSelectorData(PanelType.Exercises);
                    break;
                case PanelType.Simulators:
                    data = new SimulatorSelectorData(PanelType.Simulators);
                    break;
                case PanelType.ModulesFlat:
                    data = new ModuleFlatSelectorData(PanelType.ModulesFlat);
                    break;
                case PanelType.Checkpoints:
                    data = new CheckpointSelectorData()
                    {
                        previousPanel = this.previousPanel
                    };
                    break;
                case PanelType.AvatarSelection:
                    data = new AvatarSelectorData();
                    break;                
                case PanelType.None:
                    break;
            }

            return data;
        }

        /// <summary>
        /// List.Find returns null when no entry has that type.
        /// </summary>
        private PanelSetup GetPanelByType(PanelType panelType)
        {
            return this.panels.Find(p => p.panelType == panelType);
        }

        public void SetPanelPageNumber(string panelType, int page)
        {
            pagePanelMap[panelType] = page;
        }

        /// <summary>
        /// Returns 0, the first page, for a panel never stored.
        /// </summary>
        public int GetPanelPageNumber(string panelType)
        {
            if (pagePanelMap.ContainsKey(panelType))
            {
                return pagePanelMap[panelType];
            }
            return 0;
        }

        void OnDestroy()
        {
            // activitiesMachine exists only once Init has run inside TimelineCR, hence the null
            // check.
            activitiesMachine?.Dispose();
        }

        /// <summary>
        /// Destroys the current panel and requests the start panel again; by then requestedPanel is
        /// no longer None, so RequestPanel keeps the argument.
        /// </summary>
        public void Restart()
        {
            activitiesMachine.DestroyInstantiatedPrefab();
            SetupFirstPanel();
        }

        public void ResetLanguage()
        {
            // Nothing to restore unless SetENLocaleForUnit saved a language, for example the code
            // that was current before a unit without that language forced a switch to "en".
            if (string.IsNullOrEmpty(AppSettings.PreUnitLanguageCode))
                return; 

            ConfigManager.Set("languageCode", AppSettings.PreUnitLanguageCode, ConfigManager.Layer.Volatile, true);
            // Cleared so the saved language is restored only once.
            AppSettings.PreUnitLanguageCode = "";
            LocalizationManager.CurrentLanguageCode = ConfigManager.Get("languageCode", layer: ConfigManager.Layer.Combined);
            speechRecognitionManager.Init();
        }

        /// <summary>
        /// The clear-progress prompt takes precedence. Otherwise a forced login opens the pincode
        /// panel, and only after that does an anonymous user outside demo mode get the warning.
        /// </summary>
        private void CheckForWarnings()
        {
            //first check if Step 3 :: Prompt to clear progress
            if (CheckClearProgressStep())
                return;

            if (ForceMibezaGoLogin)
            {
                var appUI = FindObjectOfType<ApplicationUI>();
                if (appUI != null)
                    appUI.OpenPanel(ApplicationUI.PanelType.Pincode);
                return;
            }
            else if (userProfileManager.userProfile.userType == UserProfile.UserType.Anon && !AppSettings.DemoMode)
            {
                DisplayAnonWarning();
            }
        }

        private void DisplayAnonWarning()
        {
            SystemUIManager.Show(SystemUIManager.UIType.Standard,
                new SystemUIManager.PopupOptions("",
                Localisation.GetText(ID_ANON_MODE_WARNING_TEXT, true),
                Localisation.GetText(ID_CONTINUE, true),
                "", ""));
        }

        private bool CheckClearProgressStep()
        {
            // Applies only on shared devices, once the profile has started any module and at least
            // one unit has already been launched this app session.
            if (AppSettings.SharedDevice //step only in Shared Devices
                && userProfileManager.userProfile.ModuleProgression.HasStartedAnyModules() //if module progression
                && Singleton<ScenarioManager>.Instance.GetNumOfUnitLaunchesThisAppSession() > 0 //and not the first unit launch, but subsequent one(s)
                )
            {
                #region Step 3 : prompt to clear progress
                // Anonymous users are offered resume or start from beginning; signed-in users are
                // offered continue or sign out.
                if(userProfileManager.userProfile.userType == UserProfile.UserType.Anon)
                {
                    SystemUIManager.Show(SystemUIManager.UIType.FitText,
                        new SystemUIManager.PopupOptions("",
                        Localisation.GetText(ID_RESETONSTARTOPTION_TEXT, true),
                        Localisation.GetText(ID_RESUME, true),
                        Localisation.GetText(ID_STARTFROMBEGINNING, true),
                        ""),
                        callback: (x) =>
                        {
                            // start from beginning
                            if (x == 1)
                            {
                                // Index 1, the second button, wipes the anonymous progress: sign
                                // out of reporting, reset the profile and selections, then
                                // RequestSkip; if login is now forced, the pincode panel opens.
                                ReportingManager.Handler?.SignOut();
                                Singleton<UserProfileManager>.Instance?.Reset();
                                ContentTracker.openCourseOverview = false;
                                ContentTracker.ResetSelections();
                                RequestSkip();
                                if (ForceMibezaGoLogin)
                                {
                                    var appUI = FindObjectOfType<ApplicationUI>();
                                    if (appUI != null)
                                        appUI.OpenPanel(ApplicationUI.PanelType.Pincode);
                                }
                            }
                        });

                }
                else
                {
                    SystemUIManager.Show(SystemUIManager.UIType.FitText,
                        new SystemUIManager.PopupOptions("",
                        Localisation.GetText(ID_RESETONCOMPLETEOPTION_TEXT, true),
                        Localisation.GetText(ID_CONTINUE, true),
                        Localisation.GetText(ID_SIGNOUT, true),
                        ""),
                        callback: (x) =>
                        {
                            // sign out
                            if (x == 1)
                            {
                                ReportingManager.Handler?.SignOut();
                                Singleton<UserProfileManager>.Instance?.Reset();
                                // Signing out also resets the licence and restarts the app.
                                Singleton<LicenseManager>.Instance.Reset();
                                ApplicationLauncher.RestartApp();                              
                            }
                        });
                }

                // The dialog is shown in both branches, and returning true makes CheckForWarnings
                // skip its other checks.
                dialogUI.Show();

                return true;
                #endregion
            }

            return false;
        }
        /// <summary>
        /// Async void, so callers cannot await it; onComplete is the only completion signal, and it
        /// is not invoked when the unit is already downloading or the user cancels the language
        /// warning.
        /// </summary>
        public async void HandleScenarioAssetsLoad(Downloadable downloadableUI, Action onComplete = null)
        {
            // Looks up the unit by ContentTracker.selectedUnitID and stores it as currentUnitInfo,
            // which the load and download methods read.
            ContentTracker.currentUnitInfo = ScenarioManifest.GetUnitInfoByID(scenarioManager.Manifest.units.ToList(), ContentTracker.selectedUnitID);
            UnitInfo unitInfo = ContentTracker.currentUnitInfo;
            if (unitInfo.isDownloading())
                return;

            // Example: a downloaded unit with an update available needs a download, while a
            // downloaded, current unit only needs loading.
            bool downloadNeeded = !unitInfo.isDownloaded() || unitInfo.updateAvailable;
            downloadNeeded = downloadNeeded && !unitInfo.isDownloading();

            bool moduleSupportsLocale = unitInfo.HasLanguage(AppSettings.CurrentLanguageCode);
            if (!moduleSupportsLocale)
            {
                // With "en-US" as the current language, the switch to English happens without
                // prompting.
                if (AppSettings.CurrentLanguageCode == "en-US")
                {
                    SetENLocaleForUnit();
                    await ReadyScenarioAsync(downloadableUI, unitInfo, downloadNeeded);
                    onComplete?.Invoke();
                }
                else
                {
                    LocaleWarning(downloadableUI, unitInfo, downloadNeeded, onComplete);
                }
            }
            else
            {
                await ReadyScenarioAsync(downloadableUI, unitInfo, downloadNeeded);
                onComplete?.Invoke();
            }
        }

        void LocaleWarning(Downloadable downloadableUI, UnitInfo unitInfo, bool downloadNeeded, Action onComplete = null)
        {
            SystemUIManager.Show(SystemUIManager.UIType.Standard,
                            new SystemUIManager.PopupOptions(Localisation.GetText("WARNING", true),
                            Localisation.GetText("languageNotSupported", true),
                            Localisation.GetText(ID_CONTINUE, true),
                            Localisation.GetText("CANCEL", true), ""),
                            callback: async (x) =>
                            {
                                // Index 0 is the Continue button; cancelling leaves the language
                                // unchanged and does not call onComplete.
                                if (x == 0)
                                {
                                    SetENLocaleForUnit();
                                    await ReadyScenarioAsync(downloadableUI, unitInfo, downloadNeeded);
                                    onComplete?.Invoke();
                                }
                            });
        }

        void SetENLocaleForUnit()
        {
            // Saves the current language so ResetLanguage can restore it the next time Init runs.
            AppSettings.PreUnitLanguageCode = AppSettings.CurrentLanguageCode;
            Localisation.SetLanguage("en");
            ConfigManager.Set("languageCode", "en", ConfigManager.Layer.Volatile, true);
            // Speech recognition is re-initialised after the language config changes.
            speechRecognitionManager.Init();
        }

        async Task ReadyScenarioAsync(Downloadable downloadableUI, UnitInfo unitInfo, bool downloadNeeded)
        {
            // When a download is needed it takes the place of loading in this call;
            // LoadScenarioAssets runs only for units already downloaded and current.
            if (downloadNeeded)
            {
                await DownloadScenario(downloadableUI);
            }
            else
            {
                await LoadScenarioAssets();
            }
        }

        async Task LoadScenarioAssets()
        {
            // guaranteed that the current ScenarioManager.currentSession is the one we want to use
            try
            {
                // The finally block hides the loading screen on success and on failure alike.
                SetLoadingScreen(true);
                // load scenario and avatar
                AddressablesManager.AddressableStatus loadUnitAndAvatarStatus = await AddressablesManager.LoadScenarioAndAvatarAsync(ContentTracker.currentUnitInfo);
                if (!loadUnitAndAvatarStatus.passed)
                {
                    // Failures are thrown so the catch below reports them in one place.
                    throw new Exception(loadUnitAndAvatarStatus.message);
                }

                // load onboarding scenario and avatar
                if (!userProfileManager.userProfile.HasCompletedOnboarding())
                {
                    // Users who have not completed onboarding also need the onboarding unit paired
                    // with this unit loaded.
                    UnitInfo onboardingUnitInfo = ScenarioManager.Instance.GetOnboardingUnitInfoForUnit(ContentTracker.currentUnitInfo.ID);
                    AddressablesManager.AddressableStatus onboardingStatus = await AddressablesManager.LoadScenarioAndAvatarAsync(onboardingUnitInfo);
                    if (!onboardingStatus.passed)
                    {
                        throw new Exception(onboardingStatus.message);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                AddressableLoadingFailure(e.Message);
            }
            finally
            {
                SetLoadingScreen(false);
            }
        }

        void AddressableLoadingFailure(string message)
        {
            // The user sees a generic message; the error text goes only to the log.
            SystemUIManager.Show(SystemUIManager.UIType.Standard,
                new SystemUIManager.PopupOptions("",
                Localisation.GetText("dialog/troubleLoadingScenario/text", true),
                Localisation.GetText("OK", true),
                "", ""));

            BSLogger.Log("Failed to load scenario error: " + message);
        }

        async Task DownloadScenario(Downloadable downloadableUI)
        {
            try
            {
                var downloadHandle = AddressablesManager.DownloadScenarioAndDependenciesAsync(ContentTracker.currentUnitInfo);
                // Polls about every millisecond and refreshes the download UI each time; the Unity
                // bool check skips a destroyed UI object.
                while (!downloadHandle.IsCompleted)
                {
                    if (downloadableUI)
                    {
                        downloadableUI?.HandleDownloadUI();
                    }
                    await Task.Delay(1);
                }

                // While onboarding is incomplete, the onboarding unit for this unit is downloaded
                // as well.
                if (!userProfileManager.userProfile.HasCompletedOnboarding())
                {
                    downloadHandle = AddressablesManager.DownloadScenarioAndDependenciesAsync(scenarioManager.GetOnboardingUnitInfoForUnit(ContentTracker.currentUnitInfo.ID));
                    while (!downloadHandle.IsCompleted)
                    {
                        if (downloadableUI)
                        {
                            downloadableUI?.HandleDownloadUI();
                        }
                        await Task.Delay(1);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                AddressableLoadingFailure(e.Message);

            }
            finally
            {
                // A final refresh so the UI reflects the finished or failed download.
                if (downloadableUI)
                {
                    downloadableUI?.HandleDownloadUI();
                }
            }
        }
    }
}
