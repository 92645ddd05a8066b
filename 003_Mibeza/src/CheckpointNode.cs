/*
 * Records that the user reached a checkpoint in the current scenario session and reports it.
 * Onboarding units take a separate path: reaching 100 percent marks onboarding complete and,
 * outside demo mode, reports it and saves the profile before exiting. For other units, a
 * checkpoint the user cannot access is skipped. Otherwise the node updates local module progress
 * once per checkpoint, passes the checkpoint in the session, may complete it immediately, saves
 * the session locally and, outside demo mode, sends the checkpoint and passed-event reports.
 */
using static Mibeza.ReportingEvents;
using Mibeza;
using UnityEngine;
using Mibeza.Content;
using Mibeza.Utility;
using Newtonsoft.Json;
using XNode;

[Node.NodeTint("#875b01"), Node.CreateNodeMenu("Core/Checkpoint")]
public class CheckpointNode : StepNode
{
    public string id;
    
    public PercentageType percentageType;
    public float Percentage => modulePercentage;
    public PercentageType Type => percentageType;

    public float modulePercentage;
    
    [Tooltip("A modular checkpoints selection has a button that opens any of the checkpoints. Please make sure only 1 checkpoint uses special button functionality.")]
    public bool specialStartButton;

    [Tooltip("A modular checkpoints selection let's the user to finish the experience. Please make sure only 1 checkpoint is the finish checkpoint.")]
    public bool specialFinishCheckpoint;
    [Tooltip("Set this to true to show bullet in checkpoint progression even if the checkpoint is not on the menu")]
    public bool appearsOnProgressionEvenIfNotOnMenu;

    [Tooltip("By default checkpoints are passed but not completed until the next checkpoint is reached. If you set this to true then the checkpoint will be completed immediately.")]
    public bool completeNow;

    public bool appearsOnMenu = true;
    /// <summary>
    /// Handed to the session's PassCheckpoint together with the percentage and its type.
    /// </summary>
    public bool completeLastCheckpoint = true;

    [Tooltip("Check this box if this checkpoint requires Voice Data")]
    public bool requiresVoiceInput;
    public string orderID;
    public string category;
    public Color categoryMenuColor;

    [Tooltip("Can be used to provide additional context to database")]
    public string context;

    public static string[] iconCategories = new string[]
    {
        "conversation",
        "bodyLanguage",
        "generic",
        "monologue",
        "observation",
        "reflection"
    };
    
    /// <summary>
    /// Updates the module percentage based off of the unit completion score mode set in this checkpoint node. ( Add Percentage | Absolute Percentage )
    /// </summary>
    /// <param name="currentPercentage">The user's currently recorded module completion </param>
    public float CalculatePercentageAfterCompletion(float currentPercentage)
    {
        // Absolute mode replaces the current value, and the other mode adds this node's
        // contribution. Either way the result is held between 0 and 100, so adding 30 to 85 gives
        // 100.
        return Mathf.Clamp
        (
            percentageType is PercentageType.Absolute 
                ? modulePercentage
                : modulePercentage + currentPercentage
            , 0, 
            100
        );
    }

    public override void OnEnter()
    {
        base.OnEnter();

        var up = Singleton<UserProfileManager>.Instance;
        var sm = Singleton<ScenarioManager>.Instance;
        
        // onboarding checkpoints act in their own way, this exists to clear up the checkpoint system and assure we will get accurate data
        if (sm.CurrentUnitInfo.isOnboardingUnit)
        {
            // Uses a small tolerance rather than exact equality, so only a percentage within 0.001
            // of 100 counts as finishing onboarding.
            bool completed = Mathf.Abs(modulePercentage - 100) < 0.001 ? true : false;
            
            if (completed)
            {
                up.userProfile.completedOnboarding = true;
                
                if(!AppSettings.DemoMode)
                {
                    ReportingManager.Handler.Checkpoint("onboarding", 0, Session.ToJson(sm.currentSession), (result) =>
                    {
                        Debug.Log(result == IReporting.ResultCode.Ok ? "Posted Checkpoint OK" : "Post checkpoint failed");
                    });
                    
                    
                    // The save runs only outside demo mode, so a demo run keeps the completion
                    // flag in memory alone.
                    up.Save(true);
                }
            }

            BSLogger.Log("User passed checkpoint " + id, BSLogger.LogClassification.Step);
            OnExit("exit");
            return;
        }
        
        // are we selectable?
        if (!Singleton<UserProfileManager>.Instance.IsCheckpointAvailableToUser(sm.CurrentScenario.ID, id))
        {
            // A checkpoint the user cannot access leaves through OnSkip instead of OnExit and
            // records nothing in the session.
            BSLogger.Log("Checkpoint disabled, skipped "+id, BSLogger.LogClassification.Step);   
            OnSkip();
            return;
        }
        
        // The session, progression and reports all use the ID as resolved by StateManagement, not
        // the raw id field.
        string stateString = StateManagement.GetStateString(id);

        // update local module user progression once per checkpoint, we don't push data until the end because we could rewind checkpoints
        var localModuleCompletion = sm.currentSession.passedCheckpoints.Exists(c => c.id == stateString)
            ? up.userProfile.ModuleProgression.Get(sm.CurrentScenario.ID, ContentTracker.selectedUniquePathwayUnitID)
            : up.userProfile.ModuleProgression.Update(sm.CurrentScenario.ID, ContentTracker.selectedUniquePathwayUnitID, modulePercentage, percentageType);

        // pass the checkpoint in the session
        var session = sm.currentSession;
        // This must come after the progression lookup above. Passing first would add the ID to
        // passedCheckpoints, so the lookup would then always read instead of update, and
        // revisiting a checkpoint could no longer be told apart from a first visit.
        session.PassCheckpoint(stateString, modulePercentage, completeLastCheckpoint, percentageType);
        
        // An id of "complete", in any letter case, completes the checkpoint just as completeNow
        // does.
        if (completeNow || string.Equals(id, "complete", System.StringComparison.InvariantCultureIgnoreCase))
        {
            session.CompleteLastCheckpoint();
        }

        //fire it off to local store
        sm.SaveCurrentSessionToLocalStorage();
        
        //submit checkpoint data
        if (!AppSettings.DemoMode)
        {
            // The percentage is rounded up for this report, so 12.5 is sent as 13. When Handler is
            // null, neither report is sent.
            ReportingManager.Handler?.Checkpoint(stateString, Mathf.CeilToInt(modulePercentage), Session.ToJson(session), (result) =>
            {
                Debug.Log(result == IReporting.ResultCode.Ok ? "Checkpoint save OK" : "Checkpoint save failed");
            });
            
            // The context field is resolved through StateManagement in the same way as the
            // checkpoint ID.
            ReportingManager.Handler?.PostEvent(Verbs.Passed, stateString, JsonConvert.SerializeObject(
            new PassedEvent
            {
                time = session.secondsPlayed,
                completionContribution = modulePercentage,
                moduleCompletion = localModuleCompletion,
                context = StateManagement.GetStateString(context)
            }));
        }

        BSLogger.Log("User passed checkpoint " + id, BSLogger.LogClassification.Step);
       
        OnExit("exit");
    }
}
