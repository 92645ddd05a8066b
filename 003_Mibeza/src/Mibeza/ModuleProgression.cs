using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Tracking the module progression through the scenario
    /// </summary>
    public class ModuleProgression
    {
        /// <summary>
        /// One entry per (moduleID, unitID) pair; Set and Update add an entry only when the pair is
        /// missing.
        /// </summary>
        private List<ModuleProgress> moduleProgress = new List<ModuleProgress>();

        /// <summary>
        /// How many modules have been started
        /// </summary>
        public int NumModulesStarted
        {
            get
            {
                if (moduleProgress == null || moduleProgress.Count == 0)
                {
                    return 0;
                }

                // A module counts as started only above 0%; entries kept at 0 are ignored.
                return moduleProgress.Count(x => x.percentageComplete > 0f);
            }
        }

        /// <summary>
        /// Gets the ModuleProgress object for the given module
        /// </summary>
        /// <param name="moduleID">ID of the module</param>
        /// <param name="unitID">ID of the unit of the module</param>
        /// <returns>The ModuleProgress object is found or null if nothing found</returns>
        private ModuleProgress GetProgressFor(string moduleID, string unitID)
        {
            return moduleProgress.Find(x => x.moduleID == moduleID && x.unitID == unitID);
        }

        /// <summary>
        /// Sets the progress of a module to any given percentage
        /// </summary>
        public void Set(string moduleID, string unitID, float percentageComplete)
        {
            ModuleProgress item = GetProgressFor(moduleID, unitID);
            if (item != null)
            {
                item.percentageComplete = percentageComplete;
                return;
            }

            moduleProgress.Add(new ModuleProgress
            {
                moduleID = moduleID,
                unitID = unitID,
                percentageComplete = percentageComplete,
            });
        }

        /// <summary>
        /// Updates the progress of a module
        /// </summary>
        /// <param name="moduleID">ID of the module to update the progress of</param>
        /// <param name="unitID">ID of the unit the module is in</param>
        /// <param name="newPercentageValue">The value to update to</param>
        /// <param name="percentageType">Whether the value is relative or absolute</param>
        /// <returns>The total percentage of progress of the current currentModule</returns>
        public float Update(string moduleID, string unitID, float newPercentageValue, PercentageType percentageType = PercentageType.Absolute)
        {
            // The input is clamped before use, so a relative update can only add, never subtract:
            // -10 becomes 0.
            newPercentageValue = Mathf.Clamp(newPercentageValue, 0f, 100f);

            ModuleProgress item = GetProgressFor(moduleID, unitID);
            if (item == null)
            {
                moduleProgress.Add(new ModuleProgress
                {
                    moduleID = moduleID,
                    unitID = unitID,
                    percentageComplete = 0
                });

                // Looked up again so item points at the entry just added to the list.
                item = GetProgressFor(moduleID, unitID);
            }

            // Completed modules are locked: further updates are ignored and 100 is returned.
            if (item.Completed)
            {
                return 100f;
            }

            // Relative values are added and clamped, e.g. 90 + 20 gives 100.
            item.percentageComplete = percentageType == PercentageType.Absolute ? newPercentageValue :
            Mathf.Clamp(item.percentageComplete + newPercentageValue, 0f, 100f);

            return item.percentageComplete;
        }

        /// <summary>
        /// Gets the progress of a module
        /// </summary>
        /// <returns>The percentage complete of the module</returns>
        public float Get(string moduleID, string unitID = null) => GetProgressFor(moduleID, unitID)?.percentageComplete ?? 0f;

        /// <summary>
        /// Returns whether the given module has been started
        /// </summary>
        public bool HasStarted(string moduleID, string unitID = null)
        {
            ModuleProgress item = GetProgressFor(moduleID, unitID);
            return item == null ? false : item.percentageComplete > 0;
        }

        /// <summary>
        /// Returns whether the given module has been completed or not
        /// </summary>
        public bool HasCompleted(string moduleID, string unitID = null)
        {
            ModuleProgress item = GetProgressFor(moduleID, unitID);
            return item == null ? false : item.Completed;
        }

        /// <summary>
        /// Helper method that sets the progress of the given module to be equal to the saved session progresses
        /// </summary>
        public void SetFromSession(Session session)
        {
            Set(session.scenarioID, session.unitID, session.PercentageComplete());
        }

        /// <summary>
        /// Gets a list of modules that have been started
        /// </summary>
        public IEnumerable<string> GetStartedModules()
        {
            // May list a module ID more than once when it is started in several units.
            return moduleProgress.FindAll(x => x.Started).Select(x => x.moduleID);
        }

        /// <summary>
        /// Just gets a human-readable string of the progress of each module for the PDA
        /// </summary>
        /// <returns></returns>
        public string GetDebugOutput()
        {
            StringBuilder sb = new StringBuilder();
            // Appends to sb directly; the accumulator is not used.
            moduleProgress.Aggregate(sb, (acc, x) => sb.Append($"Module {x.moduleID} at {x.percentageComplete}%\n"));
            return sb.ToString();
        }

        /// <summary>
        /// Searches the local saved sessions folder and loads all sessions into Moduleprogression script
        /// </summary>
        public void BuildFromSavedSessions()
        {
            var sessions = ScenarioManager.LoadSessionsFromLocalStorage();
            foreach (var session in sessions) {
                // Check that this is in our current manifest
                var unitInfo = Singleton<ScenarioManager>.Instance.Manifest.GetUnitInfoWithID(session.scenarioID, false);
                // Sessions for scenarios missing from the current manifest are skipped so stale
                // saves don't add progress.
                if (unitInfo == null) continue;
                
                SetFromSession(session);
            }
        }

        private class ModuleProgress
        {
            public string moduleID;
            public string unitID;
            public float percentageComplete = 0f;

            /// <summary>
            /// Completion is at 100 or more, which Set can exceed.
            /// </summary>
            public bool Completed => percentageComplete >= 100f;
            public bool Started => percentageComplete > 0f;
        }
        
        /// <summary>
        /// returns true when user has started any modules or not
        /// </summary>
        public bool HasStartedAnyModules()
        {
            return NumModulesStarted > 0;
        }
    }
}
