/*
 * LLM feedback ratings and response progress states. Each starts with a not-yet member (NotSet,
 * NotStarted), so a default field reads as unset.
 */
using System;

namespace Mibeza.LLM
{
    [Serializable]
    public enum LLMFeedbackScore
    {
        NotSet,
        ThumbsUp,
        ThumbsDown,
        Inappropriate
    }

    public enum LLMResponseStatus
    {
        NotStarted,
        Waiting,
        Success,
        Failed
    }
}
