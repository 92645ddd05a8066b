/*
 * Joins the keywords stored in session state into one comma-separated string for a keyword
 * request.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionKeywords : LLMActionData
    {
        [ReadOnly]
        public LLMParametersKeywords parameters;
        
        public override void SetActionData(List<StateData> stateIDs)
        {
            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            // Here stateID holds the count itself, not a state key, and int.Parse throws if it is
            // not a whole number.
            int maximumKeywords = int.Parse(stateIDs.Find(x => x.parameter == "maxCount").stateID);
            List<string> validKeywords = new List<string>();
            for (int i = 0; i < maximumKeywords; i++)
            {
                // Each key is the id entry's stateID plus "_keyword_" and the index. With id "k"
                // and maxCount "3", states k_keyword_0 "a", k_keyword_1 empty and k_keyword_2 "b"
                // give "a,b".
                string key = Singleton<ScenarioManager>.Instance?.currentSession?.GetState(stateIDs.Find(x => x.parameter == "id").stateID + "_keyword_" + i.ToString());
                if(!string.IsNullOrEmpty(key))
                    validKeywords.Add(key);
            }

            // If no keyword is found, keywords keeps whatever it held before.
            if (validKeywords.Count > 0)
            {
                string keywordsArray = string.Join(",", validKeywords.ToArray());
                this.parameters.keywords = keywordsArray;
            }
            
            
        }
        public override bool IsParametersSet()
        {
            return !string.IsNullOrEmpty(this.parameters.keywords);
        }
    }
}
