using System;
using Mibeza.Utility;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    // this class was added in place of LLMResponseJson to allow the compilation of archived graphs that refer
    // to it, can be deleted when those graphs are deleted.
    [Serializable]
    public class LLMResponseChatAnalysis : LLMResponseData
    {
        [ReadOnly] public LLMDataChatAnalysis data;
        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
        }
        /// <summary>
        /// Placeholder that always yields an empty string; Init here never creates data, so data
        /// stays null.
        /// </summary>
        public virtual void EvaluateResultString(string variableName, out string resultString)
        {
            resultString = string.Empty;
        }

        /// <summary>
        /// Placeholder that always yields 0 whatever variable name is passed.
        /// </summary>
        public virtual void EvaluateResultValue(string variableName, out float resultValue)
        {
            resultValue = 0;
        }
    }

    // this class was added in place of LLMDataJson to allow the compilation of archived graphs that refer
    // to it, can be deleted when those graphs are deleted.
    public class LLMDataChatAnalysis
    {

    }
}
