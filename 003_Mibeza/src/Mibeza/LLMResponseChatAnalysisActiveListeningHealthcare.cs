/*
 * Parses the active-listening healthcare analysis reply and lets callers read its data fields by
 * name through reflection. ReceiveResponse copies the JSON's inferenceId, error and data onto this
 * object. EvaluateResultString returns any public field of data as text. EvaluateResultValue looks
 * up the matching "Score" field and parses it to a float. Both lookups use data's runtime type, so
 * a public field added to the data class becomes readable without changing these methods.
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
    public class LLMResponseChatAnalysisActiveListeningHealthcare : LLMResponseChatAnalysis
    {
        [ReadOnly]
        public LLMDataChatAnalysisActiveListeningHealthcare data;

        public override void Init()
        {
            // The base Init runs first, then data is replaced with an empty object of this
            // subclass's data type.
            base.Init();
            data = new LLMDataChatAnalysisActiveListeningHealthcare();
        }

        public override void ReceiveResponse(ResponseHelper response)
        {

            // Parsing fills a separate instance, whose fields are then copied here; status is
            // Success whatever the error field holds.
            LLMResponseChatAnalysisActiveListeningHealthcare responseObj = JsonConvert.DeserializeObject<LLMResponseChatAnalysisActiveListeningHealthcare>(response.Text);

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
                // GetField matches the public field name exactly and case-sensitively. An unknown
                // name, or a field whose value is null, leaves the empty string.
                FieldInfo field = data.GetType().GetField(variableName);
                if (field != null)
                {
                    resultString = field.GetValue(data)?.ToString() ?? string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from a null data object, is logged here and the
                // result stays empty.
                Debug.LogError("An error occurred while evaluating the score criteria: " + ex.Message);
            }
        }

        public override void EvaluateResultValue(string variableName, out float resultValue)
        {
            resultValue = 0;
            // For variableName "empathy" the lookup targets "empathyScore". A stored "4.5" yields
            // 4.5, while "4,5" or an empty string fails the invariant-culture parse and the result
            // stays 0.
            string scoreFieldName = variableName + "Score";

            try
            {
                FieldInfo scoreField = data.GetType().GetField(scoreFieldName);
                if (scoreField != null)
                {
                    object scoreValue = scoreField.GetValue(data);
                    // Scores are stored as strings and parsed with the invariant culture. Text that
                    // does not parse leaves the result at 0.
                    if (scoreValue != null && float.TryParse(scoreValue.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float scoreFloat))
                    {
                        resultValue = scoreFloat;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("An error occurred while evaluating the score criteria: " + ex.Message);
            }
        }
    }

    [System.Serializable]
    public class LLMDataChatAnalysisActiveListeningHealthcare : LLMDataChatAnalysis
    {
        public string empathy;
        public string openQuestionsOrClarification;
        public string paraphrasingOrSummarizing;
        public string openQuestionsOrClarificationScore;
        public string paraphrasingOrSummarizingScore;
        public string empathyScore;
    }
    }
}
