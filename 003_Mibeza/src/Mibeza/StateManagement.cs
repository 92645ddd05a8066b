/*
 * Resolves mustache-style expressions against the current session's states and returns either a
 * string or a parsed integer.
 */
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    static class StateManagement
    {
        public static string GetStateString(string expression)
        {
            // Returns an empty string when there is no manager, no session or no expression.
            if (!Singleton<ScenarioManager>.Instance || Singleton<ScenarioManager>.Instance.currentSession == null || string.IsNullOrEmpty(expression)) return "";

            return Mustache.Replace(expression, (Singleton<ScenarioManager>.Instance.currentSession.GetStates()));
        }

        public static int GetStateInt(string expression)
        {
            if (!Singleton<ScenarioManager>.Instance)
            {
                return 0;
            }

            // A result that isn't a whole number leaves val at 0; for example, "4.5" or "" both
            // give 0.
            int.TryParse(Mustache.Replace(expression, Singleton<ScenarioManager>.Instance.currentSession.GetStates()), out int val);

            return val;
        }
    }
}
