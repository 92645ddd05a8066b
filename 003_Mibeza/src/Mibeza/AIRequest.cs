using System;
using UnityEngine;

namespace Mibeza
{
    // This is used by the llm score criteria to identify the prompt and the agreement key.

    [Serializable]
    public class AIRequest
    {
        /// <summary>
        /// Identifies the prompt used for this request.
        /// </summary>
        public string promptID;

        [Tooltip("If this is not blank then AI feedback will only by enabled if the user has agreed to this agreement key")]
        public string agreementKey;

        /// <summary>
        /// Runtime result fields that are not saved with the asset.
        /// </summary>
        [NonSerialized]
        public ScoreCriteria.Status completionStatus;
        [NonSerialized]
        public string errorReasonString;
    }
}
