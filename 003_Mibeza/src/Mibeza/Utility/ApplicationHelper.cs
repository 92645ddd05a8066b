/*
 * Shortens Application.version to a "major.minor" string, e.g. "2.5.1" gives "2.5", and returns
 * "undefined" when the version has no dot.
 */
using UnityEngine;

namespace Mibeza.Utility
{
    static class ApplicationHelper
    {
        public static string GetMajorMinorAppVersion()
        {
            int dot1 = Application.version.IndexOf('.');
            int dot2 = Application.version.IndexOf('.', dot1 + 1);

            if (dot1 != -1 && dot2 != -1)
            {
                return Application.version.Substring(0, dot2);
            }
            else if (dot1 != -1 && dot2 == -1)
            {
                // In case there is only one dot in the version number
                return Application.version.Substring(0, dot1) + ".0";
            }
            else
            {
                return "undefined";
            }
        }
    }
}
