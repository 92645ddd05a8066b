/*
 * Extends Survey to turn Likert answers into an exit output. Each question ID in questionsAnswered
 * is matched to its LikertResults entry. The value at the same position in results picks one
 * string from that entry's result list, and these strings are joined in likertResults order.
 * GetOutput then finds the first output whose likertIDs contain the joined string exactly, stores
 * its ID and returns it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "LikertSurveyData", menuName = "Mibeza/LikertSurvey", order = 1)]
    public class LikertSurvey : Survey
    {

        [Serializable]
        public class LikertResults
        {
            public string questionID;
            public List<string> result = new List<string>();
        }

        [Serializable]
        public class LikerResultOutput
        {
            [Tooltip("Name of the list of out puts + number. e.g. results0")] public string outputID;
            public string[] likertIDs;
        }

        public LikerResultOutput[] outputs;
        
        public List<LikertResults> likertResults = new List<LikertResults>();
        
        /// <summary>
        /// Kept index-aligned with results: entry c of each describes the same answer.
        /// </summary>
        [NonSerialized]
        public List<string> questionsAnswered = new List<string>();

        [NonSerialized]
        public string endResult;
        /// <summary>
        /// Unlike endResult, this field is serialised, so the last exit ID stays on the asset.
        /// </summary>
        public string outputResult;

        /// <summary>
        /// Rebuilds endResult from scratch on each call. The order follows likertResults, not the
        /// order in which questions were answered. For example, if q2 was answered first with 1 and
        /// q1 second with 0, the string is q1's result[0] followed by q2's result[1].
        /// </summary>
        public string GetResultString()
        {
            endResult = "";
            for (int i = 0; i < likertResults.Count; i++)
            {
                for (int c = 0; c < questionsAnswered.Count; c++)
                {
                    if (questionsAnswered[c] == likertResults[i].questionID)
                    {
                        endResult += likertResults[i].result[results[c]];
                    }
                    
                }
            }

            return endResult;
        }

        /// <summary>
        /// Returns null and logs an error when no output lists the joined string; outputResult then
        /// keeps its previous value.
        /// </summary>
        public string GetOutput()
        {
            GetResultString();
            foreach (LikerResultOutput output in outputs)
            {
                foreach (string id in output.likertIDs)
                {
                    if (endResult == id)
                    {
                        BSLogger.Log("Exit via: " + output.outputID,BSLogger.LogClassification.Info);
                        outputResult = output.outputID;
                        return output.outputID;
                    }
                }
            }

            Debug.LogError("Could not get output for ID: " + endResult);

            return null;
        }

    }
}
