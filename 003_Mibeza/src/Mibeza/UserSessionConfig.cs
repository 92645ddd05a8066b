/*
 * Holds a user's class and content configuration. Available content is kept as serialized config
 * text such as "u1(c1,c2),u2". That text is parsed into a unit-to-checkpoints dictionary that is
 * built lazily and not serialized. Courses built from class assignments live only in memory and
 * are not saved with the profile JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibeza.Content;
using Newtonsoft.Json;

namespace Mibeza
{
    [Serializable]
    public class UserSessionConfig
    {
        public string classLearnerId;
        public string className;
        public string availableModules;
        public DataSharing dataSharing;
        [NonSerialized, JsonIgnore] private Dictionary<string, string[]> availableContentDictionary;

        public void SetAvailableContent(string modules)
        {
            availableModules = modules;
            // Reparsing here keeps the cached dictionary in step with the new text.
            availableContentDictionary = CreateModulesDictionaryFromConfigText(availableModules);
        }

        /// <summary>
        /// Replaces any previous course list with one course per assignment, in assignment order.
        /// </summary>
        public void SetCourses(Assignment[] assignments)
        {
            availableCourses = new List<Course>();
            for (int i = 0; i < assignments.Length; i++)
            {
                Assignment assignment = assignments[i];
                Course course = new Course()
                {
                    id = assignment.courseId,
                    duration = assignment.totalDuration,
                    title = assignment.title,
                    units = assignment.units,
                    assignmentID = assignment.id,
                    enforceOrder = assignment.enforceOrder,
                    visibility =  assignment.visibility
                };

                AddCourse(assignment.id, course);
            }
        }

        void AddCourse(string assignmentID, Course course)
        {
            course.assignmentID = assignmentID;
            availableCourses.Add(course);
        }

        /// <summary>
        /// Built on first access, so after deserialization the dictionary is recreated from
        /// availableModules.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string[]> AvailableContentDictionary =>
            availableContentDictionary ??= CreateModulesDictionaryFromConfigText(availableModules);

        [JsonIgnore] [NonSerialized] private List<Course> availableCourses = new List<Course>();
        [JsonIgnore] public List<Course> AvailableCourses => availableCourses;

        public static Dictionary<string, string[]> CreateModulesDictionaryFromConfigText(string configText)
        {
            var dict = new Dictionary<string, string[]>();

            // Empty config for an anonymous user falls back to the build's content list. For other
            // users, or if that list is empty too, the result is an empty dictionary. This reads
            // the UserProfileManager singleton's profile.
            if (string.IsNullOrEmpty(configText))
            {
                //With no config for an anonymous user, the build time content is available.
                var _profile = UserProfileManager.Instance.userProfile;
                if (_profile.userType == UserProfile.UserType.Anon)
                    configText = string.Join(",", AppSettings.Persistent.content ?? Array.Empty<string>());
                
                if (string.IsNullOrEmpty(configText))
                    return dict;
            }

            // Splits on commas not inside parentheses, then takes the text before '(' as the unit
            // ID and the comma-separated text inside as checkpoints. Example: "u1(c1,c2),u2" gives
            // u1 -> [c1, c2] and u2 -> []. A repeated unit ID keeps its last entry.
            var matches = Regex.Split(configText, @",(?![^()]*\))");
            foreach (var unit in matches)
            {
                string[] unitSplit = unit.Split('(');
                string unitID = unitSplit[0];
                string[] checkpoints = unitSplit.Length > 1
                    ? unitSplit[1].Split(')')[0].Split(',')
                    : Array.Empty<string>();
                dict[unitID] = checkpoints;
            }

            return dict;
        }

        /// <summary>
        /// Both lookups use the profile manager's current config and return null when nothing
        /// matches.
        /// </summary>
        public static Course GetCourseByID(string courseID)
        {
            return UserProfileManager.Instance.userProfile.userSessionConfig.AvailableCourses.Find(c => c.id == courseID);
        }

        public static Course GetCourseByAssignmentID(string assignmentID)
        {
            return UserProfileManager.Instance.userProfile.userSessionConfig.AvailableCourses.Find(c => c.assignmentID == assignmentID);
        }
    }
}
