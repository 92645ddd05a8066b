using System;
using System.Threading.Tasks;
using Mibeza.Content;
using Mibeza.Utility;

namespace Mibeza
{
    /// Client code for interacting with the app-server's Assignments API
    public class AssignmentsAPI
    {
        /// <summary>
        /// This function is used to get all the assignments for a class.
        /// </summary>
        /// <param name="classID">The id of the class</param>
        /// <returns>True if the assignments were retrieved successfully, false otherwise</returns>
        public static async Task<bool> GetClassAssignments(string classID)
        {
            // Returns false when the request fails or the response carries no data. On success it
            // replaces the courses stored in the session config.
            var result = await Mibeza.APIHelper.Get<Mibeza.APIHelper.APIDataWrapper<Assignment[]>>(GetClassAssignmentsRequest.Url(classID), NetworkConnections.Service.LMS);
            var assignments = result?.data;

            if (assignments == null)
            {
                return false;
            }

            // Set the assignments in the user profile manager
            UserProfileManager.Instance.userProfile.userSessionConfig.SetCourses(assignments);
            return true;
        }

        /// <summary>
        /// This function is used to get all the assignments for the current user. It is used by various clients.
        /// </summary>
        /// <returns>True if the assignments were retrieved successfully, false otherwise</returns>
        public static async Task<bool> GetCoursesAssignments()
        {
            // Same as the class version but for the current user, and it writes to the same
            // session config.
            var result = await Mibeza.APIHelper.Get<Mibeza.APIHelper.APIDataWrapper<Assignment[]>>(GetCourseRequest.Url(), NetworkConnections.Service.LMS);
            var assignments = result?.data;

            if (assignments == null)
            {
                return false;
            }

            // Set the assignments in the user profile manager
            UserProfileManager.Instance.userProfile.userSessionConfig.SetCourses(assignments);
            return true;
        }
    }
}
