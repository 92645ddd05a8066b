/*
 * Parses the process arguments into a static flag-to-value dictionary and answers a few
 * session-state queries by key. CommandLineArguments must be filled by SetFromStringArray or
 * SetFromEnvironment before GetValue finds anything. SessionStateQuery reads the current user
 * profile, the selected course and the scenario session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Mibeza.Utility;

namespace Mibeza
{
    public static class CommandLineArguments
    {
        public enum Keys
        {
            Shortcode
        }

        /// <summary>
        /// Replaces the stored dictionary wholesale, so earlier arguments are dropped.
        /// </summary>
        public static void SetFromStringArray(string[] args)
        {
            _arguments.Clear();
            _arguments = ParseCommandLineArguments(args);
        }

        public static void SetFromEnvironment()
        {
            SetFromStringArray(Environment.GetCommandLineArgs());
        }

        private static Dictionary<string, string> _arguments = new Dictionary<string, string>();
        public static Dictionary<string, string> Arguments => _arguments;

        /// <summary>
        /// Looks up the lower-cased enum name with a leading dash; for example, Keys.Shortcode
        /// reads "-shortcode".
        /// </summary>
        public static string GetValue(Keys arg, string defaultValue = null)
        {
            return _arguments.GetValueOrDefault($"-{arg.ToString().ToLower()}", defaultValue);
        }

        /// <summary>
        /// Skips index 0, the program name in Environment.GetCommandLineArgs. A dash item followed
        /// by a non-dash item becomes a lower-cased key holding that value with surrounding quotes
        /// removed, so "-Shortcode", "\"ab\"" yields "-shortcode" mapped to "ab". A dash item at
        /// the end or before another dash item maps to null under its original casing, and later
        /// duplicates overwrite earlier ones.
        /// </summary>
        private static Dictionary<string, string> ParseCommandLineArguments(IReadOnlyList<string> args)
        {
            var arguments = new Dictionary<string, string>();
            for (int i = 1; i < args.Count; i++)
            {
                if (args[i].StartsWith("-"))
                {
                    if (i + 1 < args.Count && !args[i + 1].StartsWith("-"))
                    {
                        var value = args[i + 1];
                        if (value.StartsWith("\"") && value.EndsWith("\""))
                        {
                            value = value.Substring(1, value.Length - 2);
                        }
                        arguments[args[i].ToLower()] = value;
                        i++; // Skip the next item since it's the value
                    }
                    else
                    {
                        arguments[args[i]] = null;
                    }
                }
            }
            return arguments;
        }
    }
    public static class SessionStateQuery
    {
        private static class Keys
        {
            public static readonly string Pathway = "pathwayName";
            public static readonly string User = "userName";
            public static readonly string Completed = "completeDate";
        }

        /// <summary>
        /// The keys "pathwayName", "userName" and "completeDate" return the selected course's
        /// localised title, the profile display name or the current session's completion time; any
        /// other key gives default(T). The (T)(object) casts throw InvalidCastException when T does
        /// not match the value's type.
        /// </summary>
        public static T Get<T>(string key)
        {
            var config = UserProfileManager.Instance.userProfile.userSessionConfig;

            if (key == Keys.Pathway)
                return (T)(object)Localisation.GetLocalised(config.AvailableCourses
                    .Find(x => x.id == Content.ContentTracker.selectedCourseID).title);

            else if (key == Keys.User)
                return (T)(object)UserProfileManager.Instance.userProfile.displayName;

            else if (key == Keys.Completed)
            {
                var completeDate = ScenarioManager.Instance.currentSession?.completeDateTime;
                if (typeof(T) == typeof(string))
                    return (T)(object)completeDate.ToString();
                
                return (T)(object)completeDate;
            }

            return default;
        }
    }


}
