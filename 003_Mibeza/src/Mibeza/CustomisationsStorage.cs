using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;


namespace Mibeza
{
    /*
     *  IMPORTANT: While any version of a customisation will successfully deserialise, each type should be validated against the 
     *  min_required_version parameter in the json before usage.
     *  
     *  See DoesCurrentCustomisationPassMinimumVersionCheck()
     */

    /// <summary>
    /// CustomisationStorage is used to store the local version of the course's customisations.
    /// </summary>
    public static class CustomisationsStorage
    {
        public static List<CustomisationDigest> customisationsDigestList = new List<CustomisationDigest>();

        private static string currentCustomisationJSON;
        private static string currentCustomisationId;
        private static Dictionary<string, JToken> currentCustomisationDictionary = new Dictionary<string, JToken>();

        public const string MINIMUM_APP_BUNDLE_VERSION_KEY = "minimumAppBundleVersion";
        public const string CUSTOMISATION_TTS_PROVIDER_KEY = "TTSProviderId";
        public const string AVATARS_KEY = "avatars";

        #region API Fetching

        /// <summary>
        /// Fetches the top level customisations digests for a given content.
        /// All customisations will be returned no matter their type.
        /// </summary>
        /// <param name="contentID">content ID</param>
        /// <returns>Successfull fetch or not</returns>
        public static async Task<bool> FetchCustomisationsForContent(string contentID = null)
        {
            // Falls back to the scenario currently loaded.
            if (contentID == null) contentID = ScenarioManager.Instance.CurrentScenario.ID;
            
            // A null response is reported to the error manager and keeps the previous digest list.
            var response = await APIHelper.Get<APIHelper.APIDataWrapper<CustomisationDigest[]>>(GetCustomisationsRequest.Url(contentID), NetworkConnections.Service.LMS);
            if (response == null)
            {
                // Skips this frame so the reported trace starts at the caller.
                StackTrace st = new StackTrace(1, true);
                ErrorHandlingManager.Instance.HandleError(ErrorConsts.CUSTOMISATIONS_DOWNLOAD_FAIL, st.ToString());
                return false;
            }

            customisationsDigestList = response.data.ToList();
            return true;
        }

        /// <summary>
        /// Fetch customisation data by id for the given type.
        /// </summary>
        /// <typeparam name="T">Derived type of CustomisationFlat - used to deserialize the JSON</typeparam>
        /// <param name="customisationID">customisation id</param>
        /// <param name="locale">locale in ISO 639-1 format</param>
        /// <returns>Success</returns>
        public static async Task<bool> FetchCustomisationData<T>(string customisationID, string locale)
        {
            // The id and JSON are stored even when the download fails, so a failed fetch leaves
            // the JSON null and the dictionary holding the previous customisation.
            currentCustomisationJSON = await APIHelper.Get<string>(GetCustomisationFlatRequest.Url(customisationID, locale), NetworkConnections.Service.LMS);
            currentCustomisationId = customisationID;

            if (currentCustomisationJSON != null)
                currentCustomisationDictionary = JsonConvert.DeserializeObject<APIHelper.APIMsgWrapper<Dictionary<string, JToken>>>(currentCustomisationJSON).msg;
            
            if (currentCustomisationJSON != null)
            {
                // A download that is incompatible still counts as a failure and keeps the JSON in
                // memory.
                if (!DoesCurrentCustomisationPassMinimumVersionCheck())
                {
                    StackTrace st = new StackTrace(1, true);
                    ErrorHandlingManager.Instance.HandleError(ErrorConsts.CUSTOMISATION_INCOMPATIBLE_VERSION, st.ToString());
                    return false;
                }

                return true;
            }

            StackTrace calledStackTrace = new StackTrace(1, true);
            ErrorHandlingManager.Instance.HandleError(ErrorConsts.CUSTOMISATION_DOWNLOAD_FAIL, calledStackTrace.ToString());
            return false;
        }
        #endregion

        #region Local data
        /// <summary>
        /// Deserializes customisation data from JSON into a specific type.
        /// </summary>
        /// <typeparam name="T">Derived from CustomisationFlat type.</typeparam>
        /// <returns>a CustomisationFlat instance</returns>
        public static T DeserializeCustomisationData<T>() where T : CustomisationFlat
        {
            // This is a work around for deserialize back to T.
            T customisation = JsonConvert.DeserializeObject<APIHelper.APIMsgWrapper<T>>(currentCustomisationJSON).msg;
            customisation.MapParamsToState(currentCustomisationId);
            return customisation;
        }

        
        public static T GetCurrentCustomisationValue<T>(string key)
        {
            // Avatars may arrive as a single object or an array, so they take a separate path.
            if (key == AVATARS_KEY)
            {
                return GetCurrentCustomisationAvatars<T>(key);
            }

            if (!currentCustomisationDictionary.ContainsKey(key))
            {
                return default;
            }
            
            var token = currentCustomisationDictionary[key];
            
            // An explicit JSON null returns default rather than throwing in ToObject.
            if (token == null || token.Type == JTokenType.Null)
            {
                return default;
            }
            
            return currentCustomisationDictionary[key].ToObject<T>();
        }

        /// <summary>
        /// Provides a way to deserialize customisation avatar data in a way  that can handle arrays and single custom people.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetCurrentCustomisationAvatars<T>(string key)
        {
            if (!currentCustomisationDictionary.ContainsKey(key))
            {
                return default;
            }

            string rawAvatarJSON = currentCustomisationDictionary[key].ToString();
                
            // Check if the JSON is a single JSON object rather than an array and wrap in [] to make it a valid JSON array.
            if (typeof(T).IsArray && rawAvatarJSON.TrimStart().StartsWith("{"))
            {
                rawAvatarJSON = "[" + rawAvatarJSON + "]";
                
                return JsonConvert.DeserializeObject<T>(rawAvatarJSON);
            }
            
            return currentCustomisationDictionary[key].ToObject<T>();
        }

        /// <summary>
        /// Use this function to validate that minimum version key is respected.
        /// </summary>
        /// <returns>true if minimum version key is respected</returns>
        public static bool DoesCurrentCustomisationPassMinimumVersionCheck()
        {
            // No data fails the check, so a failed fetch can never pass as compatible.
            if (currentCustomisationDictionary == null || currentCustomisationDictionary.Count == 0) return false;
            
            try
            {
                // A non-numeric bundle version throws and makes the check fail.
                int currentAppBuildVersion = int.Parse(BuildInfo.BUNDLE_VERSION);
                
                // if missing this key - its fine as backward compatible.
                if (!currentCustomisationDictionary.ContainsKey(MINIMUM_APP_BUNDLE_VERSION_KEY))
                {
                    return true;
                }
                
                int currentCustomisationMinimumRequiredAppVersion = GetCurrentCustomisationValue<int>(MINIMUM_APP_BUNDLE_VERSION_KEY);
                
                // Inclusive: an app whose version equals the minimum passes.
                return currentAppBuildVersion >= currentCustomisationMinimumRequiredAppVersion;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
