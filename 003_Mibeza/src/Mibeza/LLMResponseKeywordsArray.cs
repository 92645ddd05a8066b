/*
 * Parses a reply that carries an array of keywords and stores each one, plus their count, in the
 * current session. Init resets to empty state. ReceiveResponse fills data from JSON. SaveResponse
 * then needs data.keywords to be set.
 */
using Mibeza.Utility;
using Mibeza.LLM;
using Newtonsoft.Json;
using Proyecto26;
using System;
using UnityEngine;

namespace Mibeza
{
namespace LLM
{
    [System.Serializable]
    public class LLMResponseKeywordsArray : LLMResponseData
    {
        [ReadOnly]
        public LLMKeywords data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMKeywords();
        }
        
        public override void SaveResponse(string requestID)
        {

            // Keywords are stored one per index; for example ["a","b","c"] with requestID "q1"
            // gives "q1_keyword_0" to "q1_keyword_2".
            for (int i = 0; i < data.keywords.Length; i++)
            {
                ScenarioManager.Instance.currentSession.SetState($"{requestID}_keyword_{i}", data.keywords[i]);
            }
            // The count is stored as text, "3" in the example above, so readers know how many
            // indexed keys exist; an empty array stores only "0".
            ScenarioManager.Instance.currentSession.SetState($"{requestID}_keywordsCount", data.keywords.Length.ToString());

        }
        
        public override void ReceiveResponse(ResponseHelper response)
        {
            LLMResponseKeywordsArray responseObj = JsonConvert.DeserializeObject<LLMResponseKeywordsArray>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
        
    }

    [System.Serializable]
    public class LLMKeywords
    {
        public string[] keywords;
    }
}
}
