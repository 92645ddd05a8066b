/*
 * Holds a response that carries both an analysis and a category. Init resets every field.
 * ReceiveResponse copies inferenceId, error and data from the deserialised body and sets status to
 * Success. SaveResponse stores only the category.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseAnalysisAndCategory : LLMResponseData
    {
        [ReadOnly] public LLMDataAnalysisAndCategory data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMDataAnalysisAndCategory();
        }

        public override void SaveResponse(string requestID)
        {
            // The key is the request ID plus "_category", so "q1" gives "q1_category". analysis
            // stays on data and is not written to session state.
            ScenarioManager.Instance.currentSession.SetState(requestID + "_category", data.category);
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            LLMResponseAnalysisAndCategory responseData = JsonConvert.DeserializeObject<LLMResponseAnalysisAndCategory>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }
    }

    [Serializable]
    public class LLMDataAnalysisAndCategory
    {
        public string analysis;
        public string category;
    }
}
