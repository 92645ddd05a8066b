/*
 * Collects a user's rating of an LLM response through button handlers and sends it when
 * SendFeedback is called. InitFeedbackUI must supply the request id first. The last button clicked
 * wins, and nothing is sent while the score is NotSet.
 */
using UnityEngine;
using TMPro;
using System;
using Mibeza.LLM;
using Mibeza.Utility;
using Object = UnityEngine.Object;

public class LLMFeedbackUI : MonoBehaviour
{
    LLMFeedbackScore feedback;
    string feedbackID;

   public void ThumbsUpClicked()
   {
        feedback = LLMFeedbackScore.ThumbsUp;
   }

    public void ThumbsDownClicked()
    {
        feedback = LLMFeedbackScore.ThumbsDown;
    }

    public void InappropriateClicked()
    {
        feedback = LLMFeedbackScore.Inappropriate;
    }

    public void InitFeedbackUI(string feedbackRequestID)
    {
        feedbackID = feedbackRequestID;
    }

    public void SendFeedback()
    {
        if (feedback != LLMFeedbackScore.NotSet)
        {
            LLMManager.Instance.SendFeedbackRequest(feedbackID, feedback);
        }
    }
}
