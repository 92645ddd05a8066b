/*
 * Resolves parameter references to values. Parse takes the first {{...}} id out of a string. Get
 * routes that id by its prefix (config., state., customisation. or session.) to the matching
 * store, and treats an id with no prefix as a state key.
 */
using Mibeza.Utility;

namespace Mibeza
{
    public class Parameters
    {
        public static readonly string configPath = "config.";
        public static readonly string statePath = "state.";
        public static readonly string customisationPath = "customisation.";
        public static readonly string sessionPath = "session.";

        /// <summary>
        /// Parses a Key like: "some key {{some id}} (<Person>) would <Tell || Bellow> {{otherID}}"
        /// and return the value located at the {{id}}
        /// </summary>
        public static T Parse<T>(string key)
        {
            // A key without braces is returned as is; for a non-string T this cast throws
            // InvalidCastException.
            if (!key.Contains("{{") || !key.Contains("}}"))
                return (T) (object) key;

            // Only the first {{ and the first }} are used, so "a {{x}} b {{y}}" resolves just x.
            // If }} comes before {{, the length is negative and Substring throws.
            var start = key.IndexOf("{{") + 2;
            var end = key.IndexOf("}}");
            return Get<T>(key.Substring(start, end - start), default(T));
        }
        
        public static T Get<T>(string id, T defaultValue)
        {
            var type = Type.State; // Default to State
            var innerKey = id;
            if (id.StartsWith(configPath))
            {
                type = Type.Config;
                innerKey = id.Substring(configPath.Length);
            }
            else if (id.StartsWith(statePath))
            {
                type = Type.State;
                innerKey = id.Substring(statePath.Length);
            }
            else if (id.StartsWith(customisationPath))
            {
                type = Type.Customisation;
                innerKey = id.Substring(customisationPath.Length);
            }
            else if (id.StartsWith(sessionPath))
            {
                type = Type.Session;
                innerKey = id.Substring(sessionPath.Length);
            }

            switch (type)
            {
                case Type.Config:
                    // For a non-string T, defaultValue as string passes null as the default.
                    return (T) (object) ConfigManager.Get(innerKey, defaultValue as string);
                case Type.State:
                    var session = Singleton<ScenarioManager>.Instance.currentSession;
                    if (session == null)
                        return defaultValue;
                    var value = session?.GetState(innerKey);

                    // No session, a missing state and an empty state all return defaultValue.
                    if (string.IsNullOrEmpty(value))
                        return defaultValue;
                    
                    if (typeof(T) == typeof(string))
                        return (T)(object)value;
                    
                    if (typeof(T) == typeof(int))
                    {
                        // A failed parse leaves intValue at 0, so a state of "abc" returns 0, not
                        // defaultValue.
                        int.TryParse(value, out var intValue);
                        return (T) (object) intValue;
                    }

                    // Any T other than string or int falls through to defaultValue.
                    break;
                case Type.Customisation:
                    return CustomisationsStorage.GetCurrentCustomisationValue<T>(innerKey);
                case Type.Session:
                    return SessionStateQuery.Get<T>(innerKey);
            }

            return defaultValue;
        }

        enum Type
        {
            Config,
            State,
            Customisation,
            Session
        }
    }
}
