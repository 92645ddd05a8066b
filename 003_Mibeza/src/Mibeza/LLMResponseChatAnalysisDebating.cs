/*
 * Parses the debating analysis reply and lets callers read its fields by name. Init resets through
 * the base class and installs an empty debating data object. ReceiveResponse copies inferenceId,
 * error and data from the parsed JSON. EvaluateResultString and EvaluateResultValue use reflection
 * on data's runtime type to find a public field, and on any miss they return "" or 0 instead of
 * failing.
 */
using Mibeza.Utility;
using Proyecto26;
using UnityEngine;
using Mibeza.LLM;
using Newtonsoft.Json;
using System.Reflection;
using Mibeza;
namespace Mibeza
{
namespace LLM
{
    [System.Serializable]
    public class LLMResponseChatAnalysisDebating : LLMResponseChatAnalysis
    {
        [ReadOnly]
        public LLMDataChatAnalysisDebating data;

        public override void Init()
        {
            base.Init();
            // The base Init is called first, then data gets a fresh, empty debating object.
            data = new LLMDataChatAnalysisDebating();
        }

        public override void EvaluateResultString(string variableName, out string resultString)
        {
            resultString = string.Empty;
            try
            {
                // Type.GetField with just a name finds public fields, including public instance
                // fields inherited from the base data type; the name must match case-sensitively.
                FieldInfo field = data.GetType().GetField(variableName);

                if (field != null)
                {
                    resultString = field.GetValue(data)?.ToString() ?? string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                // A thrown exception is logged and resultString keeps the empty string.
                Debug.LogError("An error occurred while evaluating the score criteria: " + ex.Message);
            }
        }


        public override void EvaluateResultValue(string variableName, out float resultValue)
        {
            resultValue = 0;
            // For "clarityOfArguments" the field looked up is "clarityOfArgumentsScore". If no
            // such field exists, the result stays 0.
            string scoreFieldName = variableName + "Score";

            try
            {
                FieldInfo scoreField = data.GetType().GetField(scoreFieldName);
                if (scoreField != null)
                {
                    object scoreValue = scoreField.GetValue(data);
                    // This parse uses the current culture and the default number style; a null
                    // value or text that does not parse leaves 0.
                    if (scoreValue != null && float.TryParse(scoreValue.ToString(), out float scoreFloat))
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

        public override void ReceiveResponse(ResponseHelper response)
        {

            // The JSON is parsed into a separate instance and its three fields are copied onto
            // this one; status becomes Success once parsing returns.
            LLMResponseChatAnalysisDebating responseObj = JsonConvert.DeserializeObject<LLMResponseChatAnalysisDebating>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;

        }
    }

    [System.Serializable]
    public class LLMDataChatAnalysisDebating : LLMDataChatAnalysis
    {
        public string respectfulCommunication;
        public string clarityOfArguments;
        public string mistakesInReasoning;
        public string discriminationAndJudgement;
    }
}
}
