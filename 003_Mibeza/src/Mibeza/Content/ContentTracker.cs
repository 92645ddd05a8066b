/*
 * Holds the user's current series, course, assignment, unit and checkpoint selection in static
 * fields, so screens share it without passing it around. ResetSelections clears that selection.
 * The content mode and class ID are kept in ConfigManager instead: the setters write and save the
 * config, and the getters read it back, the mode lazily on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Content
{
    public static class ContentTracker
    {
        public static string selectedSeriesID;
        public static string selectedCourseID;
        public static string selectedAssignmentID;
        public static string selectedUnitID;
        public static string selectedUniquePathwayUnitID;
        public static string selectedCustomisationID;
        public static CheckpointNode selectedCheckpoint;
        public static UnitInfo currentUnitInfo;
        public static bool restartUnit = false;
        public static bool openCourseOverview = false;
        public static bool courseRetrieved = false; // whether we have retrieved a course and filled this class already
        private static Mode contentMode;

        public static bool courseSelected = !string.IsNullOrEmpty(selectedCourseID) && !string.IsNullOrEmpty(selectedAssignmentID);

        public static List<string> exerciseFilters = new();
        
        public enum Mode { Unknown, SelfServe, Class }
        private static string classID;

        /// <summary>
        /// A course counts as being played only when both a course ID and an assignment ID are set,
        /// and the check runs on every call.
        /// </summary>
        public static bool isPlayingCourse()
        {
            return !string.IsNullOrEmpty(selectedCourseID) && !string.IsNullOrEmpty(selectedAssignmentID);
        }

        public static Mode UserContentMode
        {
            get => GetContentMode();
            set => SetContentMode(value);
        }

        public static string ClassID
        {
            get => GetClassID();
            set => SetClassID(value);
        }

        /// <summary>
        /// Clears the per-session selection but leaves the content mode, class ID and
        /// openCourseOverview as they are.
        /// </summary>
        public static void ResetSelections()
        {
            selectedSeriesID = null;
            selectedCourseID = null;
            selectedAssignmentID = null;
            selectedUnitID = null;
            selectedUniquePathwayUnitID = null;
            selectedCheckpoint = null;
            selectedCustomisationID = null;
            currentUnitInfo = null;
            restartUnit = false;
            courseRetrieved = false;

            // A new list is assigned rather than the old one cleared, so code still holding the
            // old list keeps its old filters.
            exerciseFilters = new();
        }

        public static void SetContentMode(Mode contentMode)
        {
            ContentTracker.contentMode = contentMode;
            // The mode is stored lower-case, e.g. "selfserve". TryParse ignores case, so it reads
            // back as SelfServe.
            ConfigManager.Set("contentMode", contentMode.ToString().ToLower());
            ConfigManager.SavePersistent();
        }

        private static void SetClassID(string classID)
        {
            ContentTracker.classID = classID;
            // Changing class also clears courseRetrieved, as ResetSelections does.
            courseRetrieved = false;
            ConfigManager.Set("classID", classID);
            ConfigManager.SavePersistent();
        }

        private static Mode GetContentMode()
        {
            // Lazy load from config manager on first fetch
            if (contentMode == Mode.Unknown)
            {

                contentMode = TryParseMode(ConfigManager.Get("contentMode"));
            }
            return contentMode;
        }

        private static string GetClassID()
        {
            return ConfigManager.Get("classID");
        }

        private static Mode TryParseMode(string modeString)
        {
            // If the config value is missing or unrecognised, TryParse leaves the default Unknown,
            // so the next GetContentMode reads the config again.
            System.Enum.TryParse(modeString, true, out Mode modeEnum);
            return modeEnum;
        }
    }
}
