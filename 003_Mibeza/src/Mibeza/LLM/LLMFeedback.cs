/*
 * Asset-side definition of a feedback prompt, linking its own ID to the request being rated and
 * carrying the part ID that ties a score to a prompt.
 */
using System;
using UnityEngine;

namespace Mibeza.LLM
{

    [Serializable]
    public class LLMFeedback
    {
        public string feedbackRequestID;

        [Tooltip("ID to retrieve information from the requests for the feedback request.")]
        public string requestID;

        [Header("Feedback data")]
        public LLMFeedbackData feedbackData;

    }

    [Serializable]
    public class LLMFeedbackData
    {
        [Tooltip("ID that is used to correlate the score to the prompt.")]
        public string feedbackForPart;

        /// <summary>
        /// These hidden fields are not read from the asset; SendFeedbackRequest builds a new
        /// LLMFeedbackData with them filled.
        /// </summary>
        [HideInInspector]
        public string userFeedback;

        [HideInInspector]
        public string endUserId;

        [HideInInspector]
        public string inferenceId;

    }
}
