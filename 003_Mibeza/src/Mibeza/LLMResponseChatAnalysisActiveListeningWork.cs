/*
 * Parses the active-listening work analysis reply and exposes its data fields by name.
 * ReceiveResponse copies inferenceId, error and data from the JSON onto this object.
 * EvaluateResultString returns a named public field of data as text. EvaluateResultValue reads the
 * field named variableName plus "Score" and parses it as a float. Both use reflection on data's
 * runtime type and log any exception instead of throwing, so callers get "" or 0 on any miss.
 */
using Mibeza.Utility;
using Proyecto26;
using UnityEngine;
using Mibeza;
using Mibeza.LLM;
using Newtonsoft.Json;
using System.Reflection;

namespace Mibeza
{
    namespace LLM
    {
    [System.Serializable]
    public class LLMResponseChatAnalysisActiveListeningWork : LLMResponseChatAnalysis
    {
        [ReadOnly]
        public LLMDataChatAnalysisActiveListeningWork data;

        public override void Init()
        {
            // The base Init is called before data is swapped for an empty object of this
            // work-specific type.
            base.Init();
            data = new LLMDataChatAnalysisActiveListeningWork();
        }

        public override void ReceiveResponse(ResponseHelper response)
        {

            // A second instance receives the parsed JSON, and only its inferenceId, error and data
            // are taken; status is marked Success once parsing returns.
            LLMResponseChatAnalysisActiveListeningWork responseObj = JsonConvert.DeserializeObject<LLMResponseChatAnalysisActiveListeningWork>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;

        }

        public override void EvaluateResultString(string variableName, out string resultString)
        {
            resultString = string.Empty;
            try
            {
                // The field name must match exactly, case included. Both a missing field and a
                // null value end as the empty string.
                FieldInfo field = data.GetType().GetField(variableName);
                if (field != null)
                {
                    resultString = field.GetValue(data)?.ToString() ?? string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions here, such as one from a null data object, are logged and leave
                // resultString empty.
                Debug.LogError("An error occurred while evaluating the score criteria: " + ex.Message);
            }
        }

        public override void EvaluateResultValue(string variableName, out float resultValue)
        {
            resultValue = 0;
            // Here "paraphrasing" maps to "paraphrasingScore". A stored "3" gives 3, and a missing
            // field or unparsable text leaves 0.
            string scoreFieldName = variableName + "Score";

            try
            {
                FieldInfo scoreField = data.GetType().GetField(scoreFieldName);
                if (scoreField != null)
                {
                    object scoreValue = scoreField.GetValue(data);
                    // A score string that does not parse, or is null, leaves the value at 0.
                    // Parsing uses the invariant culture.
                    if (scoreValue != null && float.TryParse(scoreValue.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float scoreFloat))
                    {
                        resultValue = scoreFloat;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and resultValue keeps its starting 0.
                Debug.LogError("An error occurred while evaluating the score criteria: " + ex.Message);
            }
        }
    }

    [System.Serializable]
    public class LLMDataChatAnalysisActiveListeningWork : LLMDataChatAnalysis
    {
        public string empathy;
        public string openQuestionsOrClarification;
        public string paraphrasing;
        public string openQuestionsOrClarificationScore;
        public string paraphrasingScore;
        public string empathyScore;
    }
    }
}
