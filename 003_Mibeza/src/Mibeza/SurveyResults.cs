/*
 * Holds numeric ratings for survey questions keyed by question id, with a merge, a lookup by id
 * and an average.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    [Serializable]
    public class SurveyResult
    {
        public string questionID;
        public int rating;

        public SurveyResult() { }
        
        public SurveyResult(string questionID, int rating)
        {
            this.questionID = questionID;
            this.rating = rating;
        }
    }
    
    [Serializable]
    public class SurveyResults
    {
        public string id;
        public string groupID;
        public List<SurveyResult> results;
        
        /// <summary>
        /// Leaves results null, unlike the other constructors, which create a new list or keep the
        /// caller's list as given.
        /// </summary>
        public SurveyResults() { }
        
        public SurveyResults(Survey survey)
        {
            id = survey.ID;
            groupID = survey.GroupID;
            results = new List<SurveyResult>();
        }
        
        public SurveyResults(string id)
        {
            this.id = id;
            results = new List<SurveyResult>();
        }

        public SurveyResults(string id, string groupID, List<SurveyResult> results)
        {
            this.id = id;
            this.groupID = groupID;
            this.results = results;
        }

        /// <summary>
        /// Merges by question id: matching ratings are replaced in place, unseen questions are
        /// appended as copies, and existing questions absent from inResults stay. Example: existing
        /// q1=2, q2=5 merged with q1=4, q3=1 gives q1=4, q2=5, q3=1.
        /// </summary>
        public void Overwrite(SurveyResults inResults)
        {
            for (int i = 0; i < inResults.results.Count; i++)
            {
                bool replaced = false;
                for (int j = 0; j < results.Count; j++)
                {
                    if (results[j].questionID == inResults.results[i].questionID)
                    {
                        results[j].rating = inResults.results[i].rating;
                        replaced = true;
                        break;
                    }
                }

                if (!replaced)
                {
                    results.Add(new SurveyResult()
                    {
                        questionID = inResults.results[i].questionID,
                        rating = inResults.results[i].rating
                    });
                }
            }
        }

        /// <summary>
        /// Returns the first rating for the id, or 0 when the id is absent, which looks the same as
        /// a stored rating of 0.
        /// </summary>
        public int GetScoreByID(string id)
        {
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].questionID == id)
                {
                    return results[i].rating;
                }
            }

            return 0;
        }

        public float GetAverageScore()
        {
            int score = 0;
            for (int i = 0; i < results.Count; i++)
            {
                score += results[i].rating;
            }

            // The sum is taken as an int and cast before dividing, so ratings 3, 4 and 4 give
            // 11/3, about 3.67, not 3.
            return (float) score / results.Count;
        }
    }
}
