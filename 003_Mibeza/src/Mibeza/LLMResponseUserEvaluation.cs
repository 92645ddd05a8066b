/*
 * Parses a candidate-answer evaluation that holds positive and negative internal notes, a float
 * score, a language string, feedback and a good example. Init resets the response to empty values,
 * and ReceiveResponse replaces them with the parsed reply.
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
    public class LLMResponseUserEvaluation : LLMResponseData
    {
        [ReadOnly]
        public LLMUserEvaluation data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();

            data = new LLMUserEvaluation();
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            
            // The reply is parsed into a separate instance, and only its inferenceId, error and
            // data are copied onto this object.
            LLMResponseUserEvaluation responseObj = JsonConvert.DeserializeObject<LLMResponseUserEvaluation>(response.Text);

            status = LLMResponseStatus.Success;

            inferenceId = responseObj.inferenceId;
            error = responseObj.error;
            data = responseObj.data;
            
        }
    }

    [System.Serializable]
    public class LLMUserEvaluation
    {
        /// <summary>
        /// The internal_evaluation entry holds the parsed arrays of negative and positive points.
        /// </summary>
        public InternalEvaluation internal_evaluation;
        public float answer_score;
        public string candidate_answer_language;
        public string feedback_for_candidate;
        public string good_example;
    }

    [System.Serializable]
    public class InternalEvaluation
    {
        public string[] negative;
        public string[] positive;
    }
}
}
