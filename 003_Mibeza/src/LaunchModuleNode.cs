/*
 * Starts a module from the lobby and fades out the menu music loop. When overWriteLaunchSettings
 * is set, it first finds the module in the manifest and makes it the launch target. It then loads
 * the module's assets and its onboarding unit's assets in parallel, and waits for a session to be
 * created or resumed before launching. A module missing from the manifest is logged, and the
 * method stops there. The node takes no exit itself.
 */
using System.Threading.Tasks;
using Mibeza;
using Mibeza.Audio;
using UnityEngine;
using XNode;

[CreateNodeMenu("Lobby/Launch Module"), NodeTint("#658DA6")]
public class LaunchModuleNode : StepNode
{
    public bool overWriteLaunchSettings;
    public string moduleID;
    
    /// <summary>
    /// async void, so the caller regains control at the first await while loading continues.
    /// </summary>
    public override async void OnEnter()
    {
        base.OnEnter();
        
        ScenarioManager scenarioManager = ScenarioManager.Instance;
        
        if (overWriteLaunchSettings)
        {
            // Re-set the launch settings for the scenario manager
            var unitInfo = scenarioManager.Manifest.GetUnitInfoWithID(moduleID);
            if (unitInfo == null)
            {
                Debug.LogError("Module " + moduleID +" not found check the manifest " + scenarioManager.Manifest.ID);
                return;
            }
            scenarioManager.SetLaunchSettings(unitInfo, null);
            
            // Load the assets it's going to need
            await Task.WhenAll(
                AddressablesManager.LoadScenarioAndAvatarAsync(scenarioManager.GetUnitInfoByID(moduleID)),
                // Load the onboarding assets as well, as it's going to need them 
                // when it returns to home after the scenario exits
                AddressablesManager.LoadScenarioAndAvatarAsync(
                    scenarioManager.GetOnboardingUnitInfoForUnit(unitInfo.ID)));

            // Create a session
            var done = false;
            // Session creation reports completion by callback, so the flag is polled once per
            // Task.Yield until the callback sets it.
            scenarioManager.CreateOrResumeSession(() => done = true);
            while (!done)
            {
                await Task.Yield();
            }
        }
                         
        // The launch call is not awaited, so the menu loop is stopped right after the launch
        // begins.
        scenarioManager.LaunchModuleAsync();

        StopMenuLoop();
    }

    private void StopMenuLoop()
    {
        AudioController audioController = AudioController.Instance;
        // The menu loop is looked up by the hash of its name; if no instance is playing, nothing
        // is stopped.
        int nameToHash = AudioController.NameToHash(UISounds.MenuBackgroundLoop);
        AudioInstance instance = audioController.GetInstanceFor(nameToHash);
        if (instance != null)
        {
            instance.Stop(2);
        }
    }

    public override void OnExit(string exitPort = "exit")
    {
        base.OnExit(exitPort);
    }
}
