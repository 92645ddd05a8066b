/*
 * Singleton that picks which units a user can see from a build manifest, loads a unit's
 * localisation source into I2 Localization, and creates, resumes and stores sessions as encrypted
 * JSON files under the persistent data path. A caller first stores the chosen unit, checkpoint and
 * session with SetLaunchSettings. CreateOrResumeSession then decides whether an onboarding unit
 * runs first, builds or reuses the session, registers it with the reporting handler and calls
 * back. LaunchModuleAsync plays the unit's graph. CompleteOnboardingAndContinue swaps back to the
 * launch unit after onboarding, and LeaveCurrentSession saves and unloads. currentUnitInfo,
 * currentSession and launchSettings are shared by all these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mibeza.Content;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Responsible for loading and playing a single scenario.
    /// </summary>
    public class ScenarioManager : Utility.Singleton<ScenarioManager>
    {
        /// <summary>
        /// Filled in Awake and reloaded by Manifest whenever it is null, so readers should go
        /// through Manifest.
        /// </summary>
        [NonSerialized]
        public ScenarioManifest moduleManifest;
        
        public ScenarioManifest Manifest
        {
            get
            {
                if (moduleManifest == null)
                {
                    // The (AdditionalScenarios) AssetBundle has probably been unloaded, BuildModuleManifest 
                    // file should exist in Resources folder, upon loading Addressables created files into Resources folder
                    moduleManifest = Resources.Load("BuildModuleManifest") as ScenarioManifest;
                }
                // Null if the Resources asset is missing or is not a ScenarioManifest.
                return moduleManifest;
            }
        }

        /// <summary>
        /// Limits ConsumeTokenForThisSession to one token per session; CreateOrResumeSession resets
        /// it.
        /// </summary>
        private bool consumedToken;
        /// <summary>
        /// The unit actually playing, which can be an onboarding unit rather than
        /// launchSettings.unitInfo.
        /// </summary>
        private UnitInfo currentUnitInfo;
        [HideInInspector]
        public string learnerAccessToken;
        
        [SerializeField]
        private bool demosOnlyInDemoMode;


        public UnitInfo CurrentUnitInfo
        {
            get { return currentUnitInfo; }
        }

        public Scenario CurrentScenario => currentUnitInfo?.scenario;

        /// <summary>
        /// Scenario whose localisation source is currently registered; loading another one unloads
        /// it first.
        /// </summary>
        private Scenario currentLoadedModuleLocalisations;

        public Session currentSession { get; private set; }

        /// <summary>
        /// A struct, so GetLaunchSettings hands out a copy, and changing that copy does not change
        /// the stored settings.
        /// </summary>
        public struct LaunchSettings
        {
            public UnitInfo unitInfo;
            public CheckpointNode checkpointNode;
            public Session session;

            public Scenario scenario
            {
                get { return unitInfo.scenario; }
            }

            public bool playAllCheckpoints;
        }

        private LaunchSettings launchSettings;

        /// <summary>
        /// Static, so it counts across the whole app run; incremented before validation, so
        /// launches that stop early are counted too.
        /// </summary>
        private static int moduleLaunchCount;
        
        /// <summary>
        /// Receives start, progress and completion per scenario ID alongside the encrypted session
        /// files.
        /// </summary>
        private readonly JsonSessionStatusWriter localDeviceSessionStatusBridge = new JsonSessionStatusWriter();

        #region Manifest related code
        private void Awake()
        {
            moduleManifest = Resources.Load("BuildModuleManifest") as ScenarioManifest;
        }

        public UnitInfo GetUnitInfoByID(string unitID)
        {
            // Linear scan that returns the first match, so with duplicate IDs the earlier unit
            // wins; null when none match.
            foreach (var unitInfo in Manifest.units)
            {
                if (unitInfo.ID == unitID)
                {
                    return unitInfo;
                }
            }
            return null;
        }

        public List<UnitInfo> GetUnlockedUnitsInSeries(string seriesID)
        {
            return ScenarioManifest.GetUnitInfosForSeries(GetUnlockedUnits(), seriesID,
                ScenarioManifest.FilterMode.Inclusive);
        }

        /// <summary>
        /// Returns a list of IDs for all series available to the current user
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllSeriesIDs()
        {
            // In demo mode the demos filter is the single series offered.
            if (AppSettings.DemoMode)
            {
                return new List<string>() {ScenarioManifest.demosFilter};
            }

            return ScenarioManifest.GetUniqueSeriesIDsInUnitInfoList(GetUnlockedUnits());
        }

        /// <summary>
        /// Returns a list of all units being tracked by this build of the app, irrespective of whether the user has access
        /// </summary>
        /// <returns></returns>
        public List<UnitInfo> GetAllUnits()
        {
            return Manifest.units.ToList();
        }

        /// <summary>
        /// Returns a list of all units the current user has unlocked
        /// </summary>
        /// <returns></returns>
        public List<UnitInfo> GetUnlockedUnits()
        {
            // Demo mode ignores the user's unlocks and offers every manifest unit in the demos
            // series.
            if (AppSettings.DemoMode)
            {
                return ScenarioManifest.GetUnitInfosForSeries(Manifest.units.ToList(), ScenarioManifest.demosFilter,
                    ScenarioManifest.FilterMode.Inclusive);
            }

            // Keeps manifest units whose IDs the profile has unlocked, then, unless AIEnabled is
            // set (false by default), drops units whose LLM use is Required.
            var withTheUserUnlocks = ScenarioManifest.GetUnitInfosForIDs(Manifest.units.ToList(),
                Utility.Singleton<UserProfileManager>.Instance.GetUnlockedUnitIDs());
            
            // if we are NOT ai enabled, remove any units that are ai enabled
            var withFinalFilter = ConfigManager.GetBool("privacy/AIEnabled", false) switch
            {
                false => withTheUserUnlocks.Where(unit => unit.llmUsage != LLMUsage.Required).ToList(),
                _ => withTheUserUnlocks
            };

            // Hides the demos series outside demo mode: unlocked A (LLM required), B (demos) and C
            // with AI off give just C.
            if (demosOnlyInDemoMode)
            {
                return ScenarioManifest.GetUnitInfosForSeries(withFinalFilter,
                    ScenarioManifest.demosFilter, ScenarioManifest.FilterMode.Exclusive);
            }

            return withFinalFilter;
        }

        public UnitInfo GetOnboardingUnitInfoForUnit(string unitID)
        {
            return Manifest.GetOnboardingUnitFor(unitID);
        }
        
        #endregion
        #region Loading / Unloading
        public void LoadUnitLocalisations(Scenario scenario)
        {
            // Only one module source is registered at a time.
            if (currentLoadedModuleLocalisations)
            {
                UnloadModuleLocalisations();
            }

            if (scenario.localisation)
            {
                var loadedSource =
                    (scenario.localisation as I2.Loc.LanguageSourceAsset)?.mSource;
                // The dictionary is rebuilt before the source is registered, so LocalizeAll sees
                // current terms.
                loadedSource?.UpdateDictionary();

                //Prevent loading of the same data twice
                if (!I2.Loc.LocalizationManager.Sources.Contains(loadedSource))
                {
                    I2.Loc.LocalizationManager.Sources.Add(loadedSource);
                    I2.Loc.LocalizationManager.LocalizeAll();
                }
                else
                {
                    Debug.LogWarning($"Attempt to load module localisations twice - ignoring");
                }

                // Recorded even when the source was already registered, so a later unload still
                // removes it.
                currentLoadedModuleLocalisations = scenario;
            }
            else
            {
                Debug.LogError($"No localisation specified for this scenario - are you sure??");
            }
        }

        /// <summary>
        /// With no argument it unloads the current module's source. Either way
        /// currentLoadedModuleLocalisations is cleared, even when another scenario is passed.
        /// </summary>
        public void UnloadModuleLocalisations(Scenario scenario = null)
        {
            if (scenario == null)
            {
                scenario = currentLoadedModuleLocalisations;
            }

            if (scenario == null)
            {
                Debug.LogWarning("No scenario localisation to unload");
                return;
            }

            if (!scenario.localisation)
            {
                Debug.LogError("This scenario has no localisations set");
                return;
            }

            var loadedSource =
                (scenario.localisation as I2.Loc.LanguageSourceAsset)?.mSource;
            if (I2.Loc.LocalizationManager.Sources.Contains(loadedSource))
            {
                I2.Loc.LocalizationManager.RemoveSource(loadedSource);
            }

            currentLoadedModuleLocalisations = null;
        }

        public void CreateCurrentSession(UnitInfo unitInfo, bool loadFromFile = false)
        {
            BSLogger.Log($"Create Current Session {unitInfo.ID} loadFromFile = {loadFromFile}", BSLogger.LogClassification.Info);
            // A previous unit with a scenario is unloaded first, dropping its session without
            // saving it.
            if (currentUnitInfo != null && currentUnitInfo.scenario)
            {
                UnloadCurrentSession();
            }
            
            // Seeds Unity's random generator from the current millisecond, so only 1000 seeds are
            // possible.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            currentUnitInfo = unitInfo;
            if (Utility.Singleton<StepSequencer>.Instance && !currentUnitInfo.scenario.HasCheckpoints(false))
            {
                Utility.Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.Update(
                    currentUnitInfo.scenario.ID, ContentTracker.selectedUniquePathwayUnitID, 10);
            }

            LoadUnitLocalisations(currentUnitInfo.scenario);
            // The ID picks the file, so the same unit, assignment and pathway unit always reuse
            // one session file.
            var id = new LocalSessionID(unitInfo.ID, ContentTracker.selectedAssignmentID, ContentTracker.selectedUniquePathwayUnitID);
           
            var sessionPath = GetSessionPath(id);
            // A new session is created unless loadFromFile is set and a stored file exists. When
            // it is loaded, it becomes currentSession.
            var loadedSession = loadFromFile ? LoadSessionFromLocalStorage(sessionPath) : null;
            if (loadedSession == null)
            {
                var session = CreateSession(currentUnitInfo.scenario);
                if (currentUnitInfo.isOnboardingUnit)
                {
                    session.SetStateFromKeyValuePairs(currentUnitInfo.scenario.initSessionState);
                }

                currentSession = session;
                // A new session is written at once, so a later call with loadFromFile finds it.
                SaveCurrentSessionToLocalStorage();
            }
            else
            {
                currentSession = loadedSession;
            }
            
            // Runs last, so old sessions loaded from disk are patched too; the patch is not saved
            // until the next save.
            PatchCurrentSession();
        }
        
        /// <summary>
        /// Make blind-fixing on a session ( Set all passed checkpoints						
        /// </summary>
        void PatchCurrentSession()
        {
            // Sessions below version 2 get their passed checkpoints rebuilt from the scenario
            // once; bumping the version stops it running again, and new sessions already start at
            // 2.
            if (currentSession.version < 2)
            {
                // Fix session passedCheckpoints, if player did pass a checkpoint it's ok i guess
                currentSession.UpdatePassedCheckpoints(currentUnitInfo.scenario);
                currentSession.version = 2;
            }
        }

        /// <summary>
        /// Fills session metadata from the profile, app settings and ContentTracker, then applies
        /// the scenario's initial state.
        /// </summary>
        private static Session CreateSession(Scenario scenario)
        {
   
            var session = new Session()
            {
                scenarioID = scenario.ID,
                userID = Utility.Singleton<UserProfileManager>.Instance.userProfile.ID,
                locale = AppSettings.CurrentLanguageCode,
                startDateTime = DateTime.Now,
                deviceID = SystemInfo.deviceUniqueIdentifier,
                platform = AppSettings.Platform.ToString(),
                buildVersion = AppSettings.BuildVersion,
                version = 2, // ( 1+ | Blind checkpoints Fix )
                unitID = ContentTracker.selectedUniquePathwayUnitID,
                assignmentID = ContentTracker.selectedAssignmentID
            };
      
            BSLogger.Log("Creating session " +JsonUtility.ToJson(session), BSLogger.LogClassification.Info);
            session.SetStateFromKeyValuePairs(scenario.initSessionState);
            return session;
        }

        public void SaveCurrentSessionToLocalStorage()
        {
            if (currentSession == null)
            {
                Debug.LogError("currentSession is null");
                return;
            }

            // The status bridge is told about completion or progress before the file is written.
            if (currentSession.completed)
            {
                localDeviceSessionStatusBridge.CompleteSession(currentSession.scenarioID, currentSession.secondsPlayed);
            }
            else
            {
                localDeviceSessionStatusBridge?.UpdateSession(currentSession.scenarioID, currentSession.PercentageComplete(),
                    currentSession.secondsPlayed);
            }

            SaveSessionToLocalStorage(currentSession);
        }
        
        /// <summary>
        /// Returns the path whether or not it writes. A stored file whose session started later is
        /// kept, and an equal start time is overwritten; for example, a stored session started five
        /// minutes after the incoming one stays on disk.
        /// </summary>
        public static string SaveSessionToLocalStorage(Session session)
        {
            var path = GetSessionPath(new LocalSessionID(session.scenarioID, session.assignmentID, session.unitID));
            
           // If Sessions has the same time, we prioritize the new one
            if (File.Exists(path))
            {
                var fetchedSession = LoadSessionFromLocalStorage(path);
                if (fetchedSession != null && fetchedSession.startDateTime > session.startDateTime)
                {
                    return path;
                }
            }
            
            var jsonSessionString = EncryptionHelper.EncryptAES(Session.ToJson(session));
            File.WriteAllText(path, jsonSessionString);
            return path;
        }

        private static string GetSessionPath(LocalSessionID localSessionID)
        {
            // The name comes from LocalSessionID's string form, so IDs that format the same share
            // one file.
            return Path.Combine(Application.persistentDataPath, $"session_{localSessionID}.json");
        }
        
        /// <summary>
        /// Returns null when no file exists; otherwise decrypts the text and fills a new Session
        /// from the JSON.
        /// </summary>
        public static Session LoadSessionFromLocalStorage(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            var jsonSessionString = File.ReadAllText(path);
            var decrypted = EncryptionHelper.DecryptAES(jsonSessionString);
            var session = new Session();
            Session.FromJson(decrypted, ref session);
            return session;
        }

        /// <summary>
        /// Nothing is saved here, so callers that need the session on disk must save it first, as
        /// LeaveCurrentSession does.
        /// </summary>
        public void UnloadCurrentSession()
        {
            currentSession = null;
            if (currentUnitInfo != null)
            {
                UnloadModuleLocalisations(currentUnitInfo.scenario);
                currentUnitInfo = null;
            }
        }
        
        
        /// <summary>
        /// A session matches an ID when its assignment, unit and scenario IDs are all equal.
        /// </summary>
        bool IsMatchSession(in Session session, in LocalSessionID id) =>
            session.assignmentID == id.assessmentID &&
            session.unitID == id.unitID &&
            session.scenarioID == id.scenarioID;
        
          /// <summary>
          /// The in-memory session wins, so changes not yet saved are returned; otherwise it reads
          /// the file, null if none.
          /// </summary>
          public Session GetSession(LocalSessionID localSessionId)
        {
            // First check if current sesion is the session we want
            if (currentSession != null)
            {
                var session = currentSession;
                if (IsMatchSession(session, localSessionId))
                {
                    return currentSession;
                }
            }
            return LoadSessionFromLocalStorage(GetSessionPath(localSessionId));
        }
        
        public void SetLaunchSettings(UnitInfo selectUnitInfo, CheckpointNode selectedCheckpointNode, Session session = null, bool playAllCheckpoints = false, bool restartUnit = false)
        {
            launchSettings.unitInfo = selectUnitInfo;
            launchSettings.checkpointNode = selectedCheckpointNode;
            launchSettings.playAllCheckpoints = playAllCheckpoints;
            // A restart discards any passed session so CreateOrResumeSession builds a new one, and
            // sets the scenario's progression to 0 under the session's unit ID when one is given.
            if (restartUnit)
            {
                launchSettings.session = null;
                Utility.Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.Set(selectUnitInfo.scenario.ID,
                    session != null ? session.unitID : null, 0);
            }
            else
            {
                launchSettings.session = session;
            }
        }

        public LaunchSettings GetLaunchSettings()
        {
            return launchSettings;
        }
        #endregion
        #region Preonboarding

        /// <summary>
        /// Onboarding runs only when none of the four checks below apply; the launch scenario's ID
        /// must be in the manifest.
        /// </summary>
        private bool ShouldWeRunOnboarding()
        {
           
            // If we are already running the unit...
            if (GetUnitInfoByID(launchSettings.scenario.ID).isOnboardingUnit) 
                return false;
            
            // If not the first time launching the app...
            if (Utility.Singleton<ApplicationLauncher>.Instance.skipOnboarding) 
                return false;
            
            // Or if the session is already resumed...
            if (currentSession != null && currentSession.passedCheckpoints.Count > 0) 
                return false;

            // Or if user has already completed the onboarding at some point...
            if (Utility.Singleton<UserProfileManager>.Instance.userProfile.HasCompletedOnboarding())
                return false;
            
            return true;
        }

        /// <summary>
        /// Needs currentUnitInfo to be set and its scenario ID to be in the manifest.
        /// </summary>
        public bool IsCurrentlyRunningPreOnboarding()
        {
            // If we are running an onboarding unit, but it's not the same as the scenario set in launch settings
            return GetUnitInfoByID(currentUnitInfo.scenario.ID).isOnboardingUnit &&
                   launchSettings.scenario != currentUnitInfo.scenario;
        }

        /// <summary>
        /// This starts a session, if there is no session ID already stored for this module.  Otherwise it resumes using
        /// the stored session ID.  Reporting first is run before Prepare Unit Load.
        /// </summary>
        public void CreateOrResumeSession(Action onComplete = null)
        {
            // Counted before the scenario check below.
            moduleLaunchCount++;

            if (launchSettings.scenario == null)
            {
                Debug.LogError("No scenario set in launch settings");
                return;
            }

            // Keyed on the launch scenario even when an onboarding unit is about to run in its
            // place.
            localDeviceSessionStatusBridge?.StartSession(launchSettings.scenario.ID);

            // Determine if we're running an onboarding unit and we haven't already finished it
            if (ShouldWeRunOnboarding())
            {
                // The launch unit's entry point is left alone here; CompleteOnboardingAndContinue
                // sets it when switching back.
                currentUnitInfo = GetOnboardingUnitInfoForUnit(launchSettings.scenario.ID);
            }
            else
            {
                currentUnitInfo = launchSettings.unitInfo;
                // Sets the entry point on the scenario's graph itself, so every holder of that
                // scenario sees the new starting checkpoint.
                currentUnitInfo.scenario.graph.entryPoint = launchSettings.checkpointNode;
            }

            // If a session was specified use it otherwise create a new one
            currentSession = launchSettings.session ?? CreateSession(launchSettings.scenario);

            // The session belongs to the launch scenario, so onboarding writes its initial state
            // into that same session.
            if (currentUnitInfo.isOnboardingUnit)
            {
                currentSession.SetStateFromKeyValuePairs(currentUnitInfo.scenario.initSessionState);
            }
            
            // Set before any server ID exists, so the ID sent here can be null for a new session.
            DashboardReporter.SetUserMetadata("Session ID", currentSession.ID);
            DashboardReporter.SetUserMetadata("Scenario ID", CurrentScenario.ID);
            
            PatchCurrentSession();
          
            // The first start sets the start time and zeroes resumes; each later launch counts one
            // resume.
            if (!currentSession.started)
            {
                currentSession.started = true;
                currentSession.startDateTime = System.DateTime.Now;
                currentSession.resumes = 0;
            }
            else
            {
                currentSession.resumes++;
            }
            
            consumedToken = false;
            // Demo mode skips server reporting and calls onComplete synchronously, leaving the
            // metadata at the end unset.
            if (AppSettings.DemoMode)
            {
                onComplete?.Invoke();
                return;
            }
            
            //OnComplete wrapper for navigating to the next scene 
            if (currentSession.ID == null)
            {
                // With no ID yet, the server is asked for one; the callback takes the handler's
                // current ID, saves and calls onComplete even when the result is not Ok.
                BSLogger.Log("Requesting a new session ID from server", BSLogger.LogClassification.Info);

                ReportingManager.Handler.StartSession(launchSettings.scenario.ID,
                    (r) =>
                    {
                        if (r != IReporting.ResultCode.Ok)
                        {
                            Debug.LogError("ReportingManager StartSession failed");
                        }

                        currentSession.ID = ReportingManager.Handler.GetCurrentSession();
                        BSLogger.Log("Starting a new session ID from server of " + currentSession.ID, BSLogger.LogClassification.Info);
                        SaveCurrentSessionToLocalStorage();
                        onComplete?.Invoke();
                    });
            }
            else
            {
                // Check if we have a classLearnerId, otherwise lets get it
                currentSession.classLearnerID = Utility.Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig.classLearnerId;

                // The result code is not checked; onComplete runs once the handler answers.
                ReportingManager.Handler.ResumeSession(currentSession.ID,
                    (r) =>
                    {
                        BSLogger.Log("Resuming an old session ID " + currentSession.ID, BSLogger.LogClassification.Info);
                        onComplete?.Invoke();
                    });
            }
            // Runs right after the request is issued, not in its callback, so it sees whatever ID
            // the session holds at that moment.
            DashboardReporter.SetUserMetadata("Session ID", currentSession.ID);
            DashboardReporter.SetUserMetadata("Scenario ID", CurrentScenario.ID);
            DashboardReporter.SetUserMetadata("Module Language",
                ConfigManager.Get("languageCode", null, ConfigManager.Layer.Combined));
        }
        #endregion
        #region Module Running

        /// <summary>
        /// Be sure to call LaunchModuleAsync after PrepareSession
        /// </summary>
        public async Task LaunchModuleAsync()
        {
            // Requires CreateOrResumeSession to have set currentSession and currentUnitInfo.
            if (!AppSettings.DemoMode && currentUnitInfo == null)
            {
                Debug.LogError("No module info set");
                return;
            }

            if (currentSession == null)
            {
                Debug.LogError("No session available to run - check called Prepare Session() first");
                return;
            }

            await RunAsync(currentUnitInfo.scenario);
        }
        
        private async Task RunAsync(Scenario scenario)
        {
            BSLogger.Log("Running scenario " + scenario.ID, BSLogger.LogClassification.Info);
            // Re-registers the scenario's source; when it is already the current one it is removed
            // and added again.
            LoadUnitLocalisations(scenario);

            // Screen reader assets are fetched behind a loading popup only when the setting is on
            // and the scenario has a bank.
            if (ConfigManager.GetBool("screenReader", false) && scenario.screenReaderBank)
            {
                SystemUIManager.Show(SystemUIManager.UIType.Loading, new SystemUIManager.PopupOptions("", Localisation.GetText("Downloading"), "", "", ""), 0.0f);

                await ScreenReaderAssetsHandler.DownloadScreenReaderAssets_Async(scenario.screenReaderBank);

                SystemUIManager.Hide();
            }

            // Temporary Delay solution to display Loading screen
            await Task.Delay(500);

            // The graph starts at the entry point set during launch or after onboarding.
            Utility.Singleton<StepSequencer>.Instance.PopToTopOfStackAndPlay(scenario.graph);
            PDAManager.PreparePdaOnUnitLoad();
        }

        public void ConsumeTokenForThisSession()
        {
            // Repeated calls in one session consume no further tokens.
            if (!consumedToken)
            {
                Utility.Singleton<LicenseManager>.Instance.ConsumeSessionToken();
                consumedToken = true;
            }
        }

        public void LeaveCurrentSession(bool sessionCompleted)
        {
            if (currentSession == null)
            {
                return;
            }
            
            BSLogger.Log($"Leaving current session, completion = {sessionCompleted}",
                BSLogger.LogClassification.Info);

            // Completion is marked and saved before the unload below, which would otherwise drop
            // the session; incomplete sessions are not saved here.
            if (sessionCompleted)
            {
                localDeviceSessionStatusBridge?.CompleteSession(currentSession.scenarioID, currentSession.secondsPlayed);
                currentSession.Complete();
                SaveCurrentSessionToLocalStorage();
                ConsumeTokenForThisSession();
            }

            PDAManager.ClearJournal();
            // If we signed in through a class token, we need to sign out and reset the profile
            if (!string.IsNullOrEmpty(Utility.Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig.classLearnerId))
            {
                // Class-learner profiles are signed out and reset only on shared or demo devices,
                // and not while a course is playing.
                if (AppSettings.SharedDevice || AppSettings.DemoMode)
                {
                    // If using ContentTracker we don't need to log out here, as when quitting the course this data is being removed.
                    if(!ContentTracker.isPlayingCourse())
                    {
                        ReportingManager.Handler?.SignOut();
                        Utility.Singleton<UserProfileManager>.Instance.Reset();
                    }
                }
            }

            // The session and its localisation go first, then the scenario's addressable content.
            UnloadCurrentSession();
            AddressablesManager.UnloadScenario();
        }

        /// <summary>
        /// Aborts the onboarding sequence, optionally records onboarding as done and saves the
        /// profile, then restores the launch unit and starts it in the same session.
        /// </summary>
        public void CompleteOnboardingAndContinue(bool forceMarkOnboardingAsCompleted = true)
        {
            // Check if we even have an onboarding module running
            if (!GetUnitInfoByID(currentUnitInfo.scenario.ID).isOnboardingUnit)
            {
                Debug.LogError("We aren't running an onboarding module. Current module is: " +
                               CurrentScenario.ID);
                return;
            }
            
            // Abort the onboarding module that's currently running
            Utility.Singleton<StepSequencer>.Instance.AbortCurrentSequence();

            // Mark the user's profile so that we don't load the onboarding module again
            if (forceMarkOnboardingAsCompleted)
            {
                var userSystem = Utility.Singleton<UserProfileManager>.Instance;
                userSystem.userProfile.completedOnboarding = true;
                userSystem.Save(true);
            }

            // Load launch settings from before and launch them (starts the module)
            currentUnitInfo = launchSettings.unitInfo;
            // The entry point is only overridden when a checkpoint was chosen; otherwise the graph
            // keeps its current one.
            if (launchSettings.checkpointNode)
            {
                currentUnitInfo.scenario.graph.entryPoint = launchSettings.checkpointNode;
            }
            LaunchModuleAsync();
        }

        public int GetNumOfUnitLaunchesThisAppSession()
        {
            return moduleLaunchCount;
        }

        #endregion

        #region Debug methods

        /// <summary>
        /// Removes any saved session data from the device
        /// </summary>
        public static void DeleteSessionFromLocalStorage()
        {
            BSLogger.Log($"Removing sessions from {Application.persistentDataPath}", BSLogger.LogClassification.Info);
            // Only the top level of the folder is searched, and any file whose path contains the
            // session file prefix is deleted.
            foreach (var file in Directory.GetFiles(Application.persistentDataPath))
            {
                if (file.Contains("session_"))
                {
                    File.Delete(file);
                }
            }
        }

        public static IEnumerable<Session> LoadSessionsFromLocalStorage()
        {
            var files = Directory.GetFiles(Application.persistentDataPath);
            var sessions = new List<Session>();
            foreach (var file in files)
            {
                if (file.Contains("session_"))
                {
                    // Each matching file is decrypted and parsed in turn; the list is filled
                    // before being returned.
                    sessions.Add(LoadSessionFromLocalStorage(file));
                }
            }

            return sessions;
        }
        
        public List<string> MissingUnits()
        {
            // Returns unlocked IDs that no manifest unit has: unlocked A and B with only A in the
            // manifest give B; a null unlock list gives an empty list.
            var unlockedUnitIDs = Utility.Singleton<UserProfileManager>.Instance.GetUnlockedUnitIDs();

            if (unlockedUnitIDs == null)
            {
                return new List<string>();
            }

            return unlockedUnitIDs.Where(unitID =>
                    !Array.Exists(Manifest.units, x => x.ID == unitID))
                .ToList();
        }

        #endregion
    }
}
