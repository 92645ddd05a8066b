/*
 * Runs triggers and looks them up. InitTrigger copies a trigger, fills its Mustache templates from
 * the current session's states, then acts by type. A script target gets a command, the slide bank
 * sends a slide to its receiver, and the journal bank adds an article to the PDA, while retired
 * types only log an error. The static helpers search trigger lists by ID, returning the first
 * match or null, and find world-space display screens by name among the loaded scene objects.
 */
using Mibeza.Utility;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mibeza
{
    public class TriggerManager
    {
        /// <summary>
        /// Set by SlideBank triggers whose slide does not disable focus, so it holds the last
        /// focusable slide shown.
        /// </summary>
        public static string latestSlideID;

        /// <summary>Initialise a trigger to start the appropiate component. E.g. instruction, video, etc</summary>

        public static void InitTrigger(Trigger trigger)
        {
            Trigger triggerResolved = new Trigger(trigger);
            // With no current session, the templates resolve against an empty table.
            Dictionary<string, string> resolveTable = (Singleton<ScenarioManager>.Instance.currentSession?.GetStates() ?? new Dictionary<string, string>());
            triggerResolved.localisationID = Mustache.Replace(triggerResolved.localisationID, resolveTable);
            triggerResolved.section = Mustache.Replace(triggerResolved.section, resolveTable);

            // None and MirrorClose break and the retired types return. Either way, the call ends
            // with nothing done but the log.
            switch (trigger.triggerType)
            {
                case TriggerType.None:
                    Debug.LogError("You forgot to add a trigger type in the script. Trigger localisation ID: " + triggerResolved.localisationID);
                    break;
                case TriggerType.PDATrigger:
                    Debug.LogError("PDATrigger type no longer in use - please use the JournalBank");
                    return;
                case TriggerType.TVSlide:
                    Debug.LogError("PDATrigger type no longer in use - please use the JournalBank");
                    return;
                case TriggerType.TVMirror:
                    Debug.LogError("TVMirror type no longer in use - please use the SlideBank");
                    return;
                case TriggerType.ScriptTarget:
                    ScriptTarget scriptTarget = ScriptTarget.Find(triggerResolved.target);
                    if (scriptTarget != null)
                    {
                        // The animationID serves as the command text, such as "play" or "stop" for
                        // an audio target.
                        scriptTarget.SetCommand(triggerResolved.animationID);
                    }
                    else
                    {
                        Debug.LogError("Cannot find script target with name " + triggerResolved.target);
                    }
                    break;
                case TriggerType.MirrorClose:
                    Debug.LogError("MirrorClose type no longer in use - please use the SlideBank");
                    break;
                case TriggerType.SlideBank:
                    // This path expects a current session and a slide trigger that matches the
                    // resolved ID. The receiver named by that slide trigger is sent the resolved
                    // ID as its command.
                    string slideBankIDResolved = Mustache.Replace(trigger.slideBankID, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                    SlideBank.SlideTrigger st = Singleton<ScenarioManager>.Instance.CurrentScenario.slideBank.GetSlideTriggerByID(slideBankIDResolved);
                    ScriptTarget slideTarget = ScriptTarget.Find(st.slideRecieverID);
                    slideTarget.SetCommand(slideBankIDResolved);
                    if (!st.disableFocus)
                    {
                        latestSlideID = slideBankIDResolved;
                    }
                    break;
                case TriggerType.JournalBank:
                    string journalBankIDResolved = Mustache.Replace(trigger.journalBankID, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                    JournalBank.JournalTrigger journalTrigger = (Singleton<ScenarioManager>.Instance.CurrentScenario.journalBank.GetJournalTriggerByID(journalBankIDResolved));
                    if (journalTrigger==null) {
                        // If the resolved ID matches no journal entry, the raw ID is tried, so an
                        // entry can be keyed by its template text.
                        journalTrigger = Singleton<ScenarioManager>.Instance.CurrentScenario.journalBank.GetJournalTriggerByID(trigger.journalBankID);
                    }
                    PDAManager.AddJournalArticle(journalTrigger);
                    break;

            }
        }

        /// <summary>
        /// Search and get a trigger from a list of triggers by specifying a localisation ID
        /// </summary>
        public static Trigger GetTriggerByLocalisationID(string localisationID, List<Trigger> triggers)
        {
            // Uses plain string equality, so matching is case-sensitive and the first of any
            // duplicates wins.
            for (int i = 0; i < triggers.Count; i++)
            {
                if (triggers[i].localisationID == localisationID)
                {
                    return triggers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Search and get a trigger from a list of triggers by specifying a slide bank ID
        /// </summary>
        public static Trigger GetTriggerBySlideBankID(string slideBankID, List<Trigger> triggers)
        {
            // A null list gives null rather than a search.
            if (triggers == null)
            {
                return null;
            }

            for (int i = 0; i < triggers.Count; i++)
            {
                if (triggers[i].slideBankID == slideBankID)
                {
                    return triggers[i];
                }
            }
            return null;
        }

        public static Trigger GetTriggerByJournalBankID(string journalBankID, List<Trigger> triggers)
        {
            if (triggers == null)
            {
                return null;
            }

            for (int i = 0; i < triggers.Count; i++)
            {
                if (triggers[i].journalBankID == journalBankID)
                {
                    return triggers[i];
                }
            }
            return null;
        }

        private static WorldSpaceDisplayScreen GetWorldSpaceDisplayScreenTargetByID(string id)
        {
            // FindObjectsOfType returns only active loaded objects and scans the scene on each
            // call, so an inactive screen is never matched.
            WorldSpaceDisplayScreen[] listOfTargets = UnityEngine.Object.FindObjectsOfType<WorldSpaceDisplayScreen>();
            foreach (WorldSpaceDisplayScreen wsds in listOfTargets)
            {
                if (wsds.GetName() == id)
                {
                    return wsds;
                }
            }

            return null;
        }

        public static WorldSpaceDisplayScreen FindTarget(string name)
        {
            WorldSpaceDisplayScreen[] listOfTargets = UnityEngine.Object.FindObjectsOfType<WorldSpaceDisplayScreen>();
            foreach (WorldSpaceDisplayScreen wsds in listOfTargets)
            {
                if (wsds.GetName() == name)
                {
                    return wsds;
                }
            }
            // Unlike the private lookup, a miss is logged before null is returned.
            Debug.LogError("Could not find World Space Display Screen with name: " + name);
            return null;
        }
    }
}
