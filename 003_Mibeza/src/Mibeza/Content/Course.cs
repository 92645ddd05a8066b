/*
 * Describes a course as an ordered array of units and answers questions about it for the current
 * user: progress, whether every unit is in the scenario manifest, whether the course is empty, and
 * whether a unit is locked. Locking applies only when enforceOrder is set, and it requires every
 * earlier unit in the array to be completed. Progress and locking both read the user profile's
 * module progression, keyed by a unit's contentId and id.
 */
using System.Collections.Generic;

using Mibeza.Utility;

namespace Mibeza.Content
{
    public class Course
    {
        public string id;
        public int duration;
        public Dictionary<string, string> title;
        public Unit[] units;
        public string assignmentID;
        public bool enforceOrder = false;
        public string visibility;

        /**
         * Calculates the percent completed (0-1), by counting the completions of units registered in the module progression
         */
        public float GetUserProgress()
        {
            var progress = UserProfileManager.Instance.userProfile.ModuleProgression;
            float completed = 0;
            // Sums whatever progress.Get returns for each unit and divides by the unit count.
            foreach (Unit unit in units)
            {
                completed += progress.Get(unit.contentId, unit.id);
            }
            return completed / units.Length;
        }

        /**
         * Calculates the percent completed (0-100), counting only completed units that are not locked
         */
        public float GetUserProgressViaLockedUnits()
        {
            float completed = 0;
            foreach (Unit unit in units)
            {
                // If the user has the unit unlocked and completed, increment completed
                if (!IsUnitLocked(unit.id) && UserProfileManager.Instance.userProfile.ModuleProgression.HasCompleted(unit.contentId, unit.id))
                {
                    completed += 1;
                }
            }
            // Example: 4 units, 3 of them unlocked and completed, give 3 / 4 * 100 = 75.
            return (completed / units.Length) * 100f;
        }

        public int GetUnitCount()
        {
            if (units == null || units.Length == 0)
            {
                return 0;
            }

            return units.Length;
        }

        public bool IsInManifest()
        {
            if (units == null || units.Length == 0)
            {
                return false;
            }

            var manifest = ScenarioManager.Instance.Manifest;
            foreach (var unit in units)
            {
                // Manifest lookups use contentId, whereas locking matches on the unit's own id.
                if (manifest.GetUnitInfoWithID(unit.contentId) == null)
                {
                    BSLogger.Log("Unable to play pathway as it's missing unit: " + unit.contentId);
                    return false;
                }
            }

            return true;
        }

        public bool IsPathwayEmpty()
        {
            if (units == null || units.Length == 0)
            {
                BSLogger.Log("Pathway is empty");
                return true;
            }

            return false;
        }

        public bool IsUnitLocked(string unitID)
        {
            if (enforceOrder == false)
            {
                return false;
            }

            // Developer settings in the settings menu
            if (ConfigManager.GetBool("unlockUnits"))
            {
                return false;
            }

            int index = System.Array.FindIndex(units, unit => unit.id == unitID);
            if (index == -1)
            {
                // An ID that is not in this course is treated as locked.
                return true;
            }

            // Go through all units in order and check that every previous unit is completed
            foreach (Unit unit in units)
            {
                if (unit.id == unitID)
                {
                    break;
                }
                if (!UserProfileManager.Instance.userProfile.ModuleProgression.HasCompleted(unit.contentId, unit.id))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
