using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Mibeza.Utility;
using CommandTerminal;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Three layers, Static, Persistent and Volatile, each map keys to string values. Reads go from
    /// Volatile down to Static, so the highest layer holding a key wins.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Preset keys
        /// </summary>
        public static class Presets
        {
            public const string HideLockedModules = "hideLockedModules";
            public const string SkipOnboarding = "skipOnboarding";
        }

        /// <summary>
        /// Config keys to be used in ini and other config like sources
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// A "/" in a key matches one level of nested JSON object in FromJson. For example,
            /// {"XAPI":{"endpoint":…}} loads as "XAPI/endpoint".
            /// </summary>
            public const string XAPIEndpoint = "XAPI/endpoint";
            public const string XAPIApikey = "XAPI/apikey";
            public const string DeveloperMode = "developerMode";
            public const string KioskMode = "kiosk";
            public const string KioskContent = "kioskContent";
            public const string LanguageCode = "languageCode";
            public const string RegionCode = "RegionCode";
            public const string LicensingEndpoint = "Licensing/endpoint";
            public const string LicensingApikey = "Licensing/apikey";
            public const string AppAnalyticsAllowed =  "privacy/appAnalytics";
            public const string VoiceRecognitionAllowed =  "privacy/voiceRecognition";
            public const string LearnerDataCollectionAllowed =  "privacy/learnerDataCollection";
            public const string SharedDeviceMode =  "privacy/sharedDevice";
            public const string AllowUserOverrideSettings =  "privacy/allowUserOverride";
            public const string UsageMode =  "privacy/usageMode";
            public const string AIEnabled = "privacy/AIEnabled";
            public const string OperationMode = "operationMode"; // Online | Local | Demo
            public const string ContentMode = "contentMode"; //  Online | Local
            public const string ClassID = "classID";
            public const string AllowAnonymous = "allowAnonymous";
            public const string AllowGuests = "allowGuests";
            public const string CollapseSeries = "collapseSeries";
            public const string DefaultMicrophone = "defaultMicrophone";
            public const string UnlockCheckpoints = "unlockCheckpoints";
            public const string UnlockUnits = "unlockUnits";
            public static string HideLockedCheckpoints = "HideLockedCheckpoints";
            public const string ConversationDebugFlags = "conversationDebugFlags"; // none | animation

            public const string HideCountdown = "hideCountdown";
            public const string DemoMode = "demoMode";

            public const  string SessionUser = "session/user";
            public const string SessionUserName = "session/userName";
            public const string SessionClassLearner = "session/classLearner";
            public const string SessionContent = "session/content";
            public const string SessionClassName = "session/className";
            public const string MaxGuestLoginTime = "maxGuestLoginTime";
            public const string MaxInactivityTime = "maxInactivityTime";
            public const string TryUpgrade = "tryUpgrade";

            
            
            
            public const string EnvironmentVolume = "EnvironmentVolume";
            public const string VoicesVolume = "VoicesVolume";
            public const string SFXVolume = "SFXVolume";

            public const string KeyboardNavigation = "keyboardNavigation"; // enable | disable
            public const string KeyboardActionsRebind = "keyboardActionsRebind"; // enable | disable
            public const string ScreenReader = "screenReader"; // enable | disable
            public const string SpeechControl = "speechControl"; // enable | disable
            public const string HeadMovement = "mobility/headMovement"; // enable | disable
            public const string HandMovement = "mobility/handMovement"; // enable | disable
            public const string Magnifier = "magnifier"; // enable | disable
            public const string VoiceAlternativeInput = "voiceAlternativeInput"; // enable | disable
            public const string CaptionsEnabled = "captionsEnabled"; // enable | disable
            public const string CaptionsBackground = "captionsBackground"; // enable | disable
            public const string CaptionsPrefix = "captionsPrefix"; // enable | disable
            public const string CaptionsFontSizeMultiplier = "captionsFontSizeMultiplier"; // float
            public const string Photosensitivity = "photosensitivity";// enable | disable
            public const string TimeBasedAlternative = "timeBasedAlternative";// enable | disable

        }

        /// <summary>
        /// Config Item
        /// </summary>
        [Serializable]
        public struct ConfigItem
        {
            public bool mutable;
            public string value;
        }

        /// <summary>
        /// Config Layers
        /// </summary>
        public enum Layer
        {
            Static, // Loaded from ini files (global, publisher, device)
            Persistent, // Configuration in the app persistent path
            Volatile, // Changes are not persisted
            Combined // A combination of all (fake layer)
        };

        public delegate void OnChangeDelegate();

        /// <summary>
        /// Invoked when a new config is set, can be used for reloading stuff. Note this is invoked from the main thread.
        /// </summary>
        public static event OnChangeDelegate OnChange;

        /// <summary>
        /// The layers
        /// </summary>
        private static Dictionary<string, ConfigItem>[] layers = new Dictionary<string, ConfigItem>[3];

        /// <summary>
        /// Set a config key to a value
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="value"> The Value </param>
        /// <param name="layer"> The Layer (default Volatile) </param>
        /// <param name="mutable"> Marks the value as mutable (true) </param>
        public static void Set(string key, string value, Layer layer = Layer.Volatile, bool mutable = true)
        {
            // Combined has no slot of its own to write into.
            if (layer == Layer.Combined)
            {
                Debug.LogError("Invalid operation: layer is set to Combined");
                return;
            }
           
            if (layers[(int)layer] == null)
            {
                layers[(int)layer] = new Dictionary<string, ConfigItem>();
            }
            
            // The highest layer holding the key decides, so an immutable Static entry blocks
            // writes to Persistent and Volatile too.
            if (IsMutable(key))
            {
                layers[(int)layer][key] = new ConfigItem() { mutable = mutable, value = value };
            }
            else
            {
                Debug.LogWarning("Tried to Set a immutable key in the config " + key);
            }

            // Listeners are notified after every call, including a write that was refused.
            if (OnChange != null)
            {
                OnChange();
            }
        }

        /// <summary>
        /// Return if the key is mutable (can be changed by the user/content)
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <returns></returns>
        public static bool IsMutable(string key)
        {
            // Searched top-down like Get, so the first layer that defines the key sets its
            // mutability.
            for (int i = layers.Length - 1; i >= 0; i--)
            {
                if (layers[i] != null && layers[i].ContainsKey(key))
                {
                    return layers[i][key].mutable;
                }
            }
            
            // A key no layer defines can be written.
            return true; // not defined = mutable
        }

        /// <summary>
        /// Get a key value from the config
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="defaultValue"> The value to be used when key is not found (default is null) </param>
        /// <param name="layer"> The Layer (default is Combined) </param>
        /// <returns></returns>
        public static string Get(string key, string defaultValue = null, Layer layer = Layer.Combined)
        {
            // Only the Combined read falls through the layers. A named layer returns defaultValue
            // if the key is missing there, even when another layer holds it.
            if (layer == Layer.Combined)
            {
                for (int i = layers.Length - 1; i >= 0; i--)
                {
                    if (layers[i] != null && layers[i].ContainsKey(key))
                    {
                        return layers[i][key].value;
                    }
                }
            }
            else if (layers[(int)layer] != null && layers[(int)layer].TryGetValue(key, out ConfigItem item))
            {
                return item.value;
            }

            return defaultValue;
        }

        /// <summary>
        /// A helper method that returns the config key as a float
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="defaultValue"> The value to be used when key is not found (default is 0) </param>
        /// <returns></returns>
        public static float GetNumber(string key, float defaultValue = 0)
        {
            string value = Get(key, null); // check all layers

            // An empty stored string is treated like a missing key.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            
            // Invariant culture is tried first, then the current culture. SetNumber writes with
            // the current culture, so under a comma-decimal culture 1.5 is stored as "1,5".
            // Invariant parsing rejects that, and the second parse returns 1.5.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue) || float.TryParse(value, out floatValue))
            {
                return floatValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// A helper method that Sets the config key as a float
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="newValue"> The float to set </param>
        /// <param name="layer"> The Layer </param>
        /// <param name="mutable"> The Mutability boolean (default True) </param>
        public static void SetNumber(string key, float newValue, Layer layer, bool mutable = true)
        {
            Set(key, newValue.ToString(), layer, mutable);
        }

        /// <summary>
        /// A helper method that returns the config key as a bool
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="defaultValue"> The value to be used when key is not found (default is false) </param>
        /// <returns></returns>
        public static bool GetBool(string key, bool defaultValue = false)
        {
            string value = Get(key, null); // check all layers
            // Only "true" and "True" read as true. Any other stored value, such as "1" or "yes",
            // reads as false rather than the default.
            return value == null ? defaultValue : value == "true" || value == "True";
        }

        /// <summary>
        /// A helper method that Sets the config key as a bool
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="newValue"> The bool to set </param>
        /// <param name="layer"> The Layer </param>
        /// <param name="mutable"> The Mutability boolean (default True) </param>
        public static void SetBool(string key, bool newValue, Layer layer, bool mutable = true)
        {
            // bool.ToString gives "True" or "False", both of which GetBool understands.
            Set(key, newValue.ToString(), layer, mutable);
        }

        /// <summary>
        /// Removes a key from the config tree
        /// </summary>
        /// <param name="key"> The Key </param>
        /// <param name="type"> The layer to remove (Combined = Clean both dynamic layers)</param>
        public static void Unset(string key, Layer type)
        {
            // Static is never cleared here. Unset does not raise OnChange.
            if (type == Layer.Combined)
            {
                // Erase both dynamic layers
                Unset(key, Layer.Persistent);
                Unset(key, Layer.Volatile);
                return;
            }

            if (layers[(int)type] == null)
            {
                return;
            }

            if (layers[(int)type].ContainsKey(key))
            {
                layers[(int)type].Remove(key);
            }
        }

        /// <summary>
        /// Save the persistent layer (all keys) to the main configuration file
        /// </summary>
        public static void SavePersistent()
        {
            // Save and Load each initialize storage themselves, so neither depends on the other
            // having run.
            SecurePlayerPrefs.Initialize("<APP_HASH>", "<APP_SALT>");
            string json = ToJson(Layer.Persistent);
            // The whole Persistent layer is stored as one string under "persistentConfig", which
            // LoadPersistent reads back.
            SecurePlayerPrefs.SetString("persistentConfig", json);
            SecurePlayerPrefs.Save();
        }

        /// <summary>
        /// Load the persisted configuration file into the persistent layer
        /// </summary>
        public static void LoadPersistent()
        {

            SecurePlayerPrefs.Initialize("<APP_HASH>", "<APP_SALT>");
            string json = SecurePlayerPrefs.GetString("persistentConfig");
            // This merges into the existing Persistent layer. Keys that are absent from storage
            // are kept, not cleared.
            FromJson(Layer.Persistent, json);
        }

        /// <summary>
        /// Empties a layer, defaulting to Volatile
        /// </summary>
        public static void Reset(Layer layer = Layer.Volatile)
        {
            if (layer == Layer.Combined)
            {
                Debug.LogError("Value not allowed in Config Manager");
                return;
            }
            // Replaces the dictionary rather than clearing it. OnChange is not raised.
            layers[(int)layer] = new Dictionary<string, ConfigItem>();
        }

        public static void HardReset()
        {
            // All three slots go back to null until the next Set or FromJson.
            layers = new Dictionary<string, ConfigItem>[3];
        }

        /// <summary>
        /// Serialize the static/persistent/volatile layers into escaped JSON
        /// </summary>
        /// <param name="layer"> The Layer </param>
        /// <returns></returns>
        public static string ToJson(Layer layer)
        {
            // A layer that was never written serializes to an empty string, not to "{}".
            if (layers == null || layers[(int) layer] == null)
            {
                return "";
            }
            
            string json = "{" + Environment.NewLine;
            
            foreach (KeyValuePair<string, ConfigItem> pair in layers[(int)layer])
            {
                string value = pair.Value.value;
                string key = pair.Key;

                // Stored values are expected to arrive already escaped. An unescaped one is
                // escaped here and logged.
                if (!TextUtils.AreQuotesEscaped(value))
                {
                    value = TextUtils.EscapeJSONString(value);
                    Debug.LogError("Unescaped string as a value.");
                }

                // Keys are written flat. "XAPI/endpoint" becomes a single property, which FromJson
                // reads back under the same key.
                json += $"\"{key}\" : \"{value}\"," + Environment.NewLine;
            }

            json += "}";
            return json;
        }

        /// <summary>
        /// Load the escaped JSON into a layer
        /// </summary>
        /// <param name="layer"> The Layer </param>
        /// <param name="json"> The escaped JSON </param>
        /// <param name="mutable"> Mutability, default True </param>
        public static void FromJson(Layer layer, string json, bool mutable = true)
        {
            if (layers[(int)layer] == null)
            {
                layers[(int)layer] = new Dictionary<string, ConfigItem>();
            }
            
            // Loaded entries are added to or overwrite the layer's existing entries. Nothing is
            // removed.
            Dictionary<string, ConfigItem> _layer = layers[(int)layer];

            // Holds the names of the objects currently open, innermost on top.
            Stack<string> stack = new Stack<string>();
            JsonTextReader reader = new JsonTextReader(new StringReader(json));

            while (reader.Read())
            {
                object value = reader.Value;

                if (reader.TokenType == JsonToken.EndObject)
                {
                    // The closing brace of the outer object finds an empty stack and is ignored.
                    if (stack.Count > 0)
                    {
                        stack.Pop();
                    }
                }
                else if (reader.TokenType == JsonToken.PropertyName && value != null)
                {
                    // Advances to the property's value, so the following checks look at the value
                    // token.
                    reader.Read();
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        stack.Push(value.ToString());
                    }
                    else
                    {
                        string finalKey = "";
                        // Stack enumeration yields the innermost name first, so prepending builds
                        // an outer-first path. With "a" then "b" pushed, the key for "c" becomes
                        // "a/b/c".
                        foreach (string entry in stack)
                        {
                            finalKey = $"{entry}/" + finalKey;
                        }

                        finalKey += value.ToString();

                        // JSON null and arrays carry no token value. Skip steps over an array's
                        // contents, and neither kind is stored.
                        if (reader.Value == null)
                        {
                            reader.Skip();
                            continue;
                        }

                        // Numbers and booleans are stored as their ToString text. For example,
                        // true becomes "True", which GetBool accepts.
                        string v = reader.Value.ToString();

                        if (!TextUtils.AreQuotesEscaped(v))
                        {
                            v = TextUtils.EscapeJSONString(v);
                            Debug.LogError("Unescaped string as a value.");
                        }

                        // Writes go straight into the layer and bypass the IsMutable check that
                        // Set applies. Every loaded key gets the same mutable flag.
                        _layer[finalKey] = new ConfigItem() {value = v, mutable = mutable};
                    }
                }

            }
            if (OnChange != null)
            {
                OnChange();
            }
        }

        /// <summary>
        /// Prints all keys using the Debug console
        /// </summary>
        [RegisterCommand(Help = "Show all keys/values", MinArgCount = 0, MaxArgCount = 0)]
        public static void CommandShowConfigAll(CommandArg[] args)
        {
            Debug.Log(GetDebugOutput());
        }

        /// <summary>
        /// Get a key from the Combined layer
        /// </summary>
        [RegisterCommand(Help = "Show config key value", MinArgCount = 1, MaxArgCount = 1)]
        public static void CommandGetConfig(CommandArg[] args)
        {
            Debug.Log($"Get {args[0]} = {Get(args[0].String)}");
        }

        /// <summary>
        /// Set a key in the volatile layer
        /// </summary>
        [RegisterCommand(Help = "Set config key value", MinArgCount = 2, MaxArgCount = 2)]
        public static void CommandSetConfig(CommandArg[] args)
        {
            // Uses Set's defaults, so the value goes into Volatile as mutable. It is lost unless
            // the config is saved.
            Set(args[0].String, args[1].String);
            Debug.Log($"Set {args[0]} = {Get(args[0].String)}");
        }

        /// <summary>
        /// Save the configuration to the persistent layer
        /// </summary>
        [RegisterCommand(Help = "Save config to persistent (careful)", MinArgCount = 0, MaxArgCount = 0)]
        public static void CommandSaveConfig(CommandArg[] args)
        {
            SavePersistent();
        }

        /// <summary>
        /// Reset (empties) the configuration layer by number
        /// </summary>
        [RegisterCommand(Help = "Clear config level 0 = static, 1 = persistent, 2 = volatile!", MinArgCount = 1, MaxArgCount = 1)]
        public static void CommandResetConfig (CommandArg[] args)
        {
            // The number is cast straight to Layer. 3 (Combined) is rejected by Reset with an
            // error.
            Reset((Layer)args[0].Int);
        }

        /// <summary>
        /// Load the configuration from the persistent layer
        /// </summary>
        [RegisterCommand(Help = "Load config from persistent", MinArgCount = 0, MaxArgCount = 0)]
        public static void CommandLoadConfig (CommandArg[] args)
        {
            LoadPersistent();
        }

        /// <summary>
        /// Prints the debug/terminal output
        /// </summary>
        /// <returns></returns>
        public static string GetDebugOutput()
        {
            var keys = GetAllKeys();
            string output = "";
            
            foreach (string key in keys)
            {
                // Each value is read through Combined, so it shows the winning layer's value.
                string val = Get(key);
                output += key + "=" + val + Environment.NewLine;
            }

            return output;
        }

        /// <summary>
        /// Gets all the config keys
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllKeys()
        {
            List<string> keys = new List<string>();
            // Keys are listed from Volatile down, each only once.
            for (int i = layers.Length - 1; i >= 0; i--)
            {
                if (layers[i] != null)
                {
                    foreach (KeyValuePair<string, ConfigItem> pair in layers[i])
                    {
                        if (!keys.Contains(pair.Key))
                        {
                            keys.Add(pair.Key);
                        }
                    }
                }
            }

            return keys;
        }
    }
}
