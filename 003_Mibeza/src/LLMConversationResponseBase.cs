using Mibeza.LLM;
using System;
using UnityEngine;

public class LLMConversationResponseBase
{
    [ReadOnly] public LLMResponseStatus status;
    [ReadOnly] public string chatId;
    [ReadOnly] public LLMError error;
    [ReadOnly] public LLMConversationReply reply;

    public virtual void ReceiveResponse(string response)
    {
        // Abstract method - intentionally empty here
    }
    
    public void ReceiveError(Exception ex)
    {
        // If ex is not a RequestException, or the request got no answer, errorString is null and
        // there is no error to read. The response body is otherwise parsed for its error field
        // before status becomes Failed.
        Proyecto26.RequestException exception = ex as Proyecto26.RequestException;
        string errorString = exception?.Response;

        LLMResponseData llmres = null;
        try
        {
            llmres = string.IsNullOrEmpty(errorString) ? null : JsonUtility.FromJson<LLMResponseData>(errorString);
        }
        catch (ArgumentException)
        {
            // A body that is not JSON carries no error fields.
        }
        error = llmres?.error;
        status = LLMResponseStatus.Failed;

        Debug.Log("LLM LLMResponse failed. " + errorString);
    }
}
