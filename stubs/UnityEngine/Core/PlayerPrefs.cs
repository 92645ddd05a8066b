// Stand-in for UnityEngine's PlayerPrefs (engine stand-in): kept in PlayerPrefs.json under Application.persistentDataPath, loaded lazily, written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JValue> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JValue> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JValue>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JValue>()
                        : new Dictionary<string, JValue>();
                }
                return s_Values;
            }
        }

        internal static void ClearCache()
        {
            s_Values = null;
        }

        static void Set(string key, JValue value)
        {
            Values[key] = value;
            Save();
        }

        static T Get<T>(string key, JTokenType type, T defaultValue)
        {
            return Values.TryGetValue(key, out JValue v) && v.Type == type ? v.ToObject<T>() : defaultValue;
        }

        /// <summary>
        /// Unity also has SetFloat, but no setter here writes a float, so GetFloat gives its
        /// default unless the file already holds a float value.
        /// </summary>
        public static void SetInt(string key, int value) => Set(key, new JValue(value));

        public static void SetString(string key, string value) => Set(key, new JValue(value));

        public static int GetInt(string key, int defaultValue = 0) => Get(key, JTokenType.Integer, defaultValue);

        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, JTokenType.Float, defaultValue);

        public static string GetString(string key, string defaultValue = "") => Get(key, JTokenType.String, defaultValue);

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            if (s_Values != null)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
            }
        }
    }
}
