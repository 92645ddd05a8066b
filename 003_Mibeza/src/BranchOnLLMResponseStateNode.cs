/*
 * Branches on the status of an earlier LLM request, which is looked up by ID in the LLM manager.
 * The prompt type decides whether the action request ID or the chat request ID is used. A missing
 * request or a missing response logs an error and leaves through failedExit. Otherwise only a
 * Success status goes to completedExit, and every other status goes to failedExit.
 */
using Mibeza.LLM;
using UnityEngine;
using XNode;
using Mibeza;

[Node.NodeTint("#2e1940"), Node.NodeWidth(320), Node.CreateNodeMenu("Flow/Branch/Branch on LLM response state")]
public class BranchOnLLMResponseStateNode : StepNode
{
    /// <summary>
    /// Selects which of the two request IDs below is read; the other one is ignored.
    /// </summary>
    [SerializeField] LLMManager.PromptType promptType;
    public string llmRequestID;
    public string llmChatRequestID;
    [Output]
    public Empty completedExit;
    [Output]
    public Empty failedExit;

    public override void OnEnter()
    {
        base.OnEnter();
        
        LLMResponseStatus responseStatus = LLMResponseStatus.NotStarted;

        // A prompt type that matches neither case leaves the status at NotStarted, which ends in
        // failedExit below.
        switch (promptType)
        {
            case LLMManager.PromptType.Action :
                LLMRequest llmRequest = LLMManager.Instance.GetLLMRequest(llmRequestID);
                    
                if (llmRequest == null)
                {
                    Debug.LogError($"LLM request with ID: {llmRequestID} not found.");
                    OnExit("failedExit");
                    return;
                }
                // Both the response wrapper and its inner Response are checked, because reading
                // the status needs both of them.
                if (llmRequest.response == null || llmRequest.response.Response == null)
                {
                    Debug.LogError($"LLM response from request: {llmRequestID} not found.");
                    OnExit("failedExit");
                    return;
                }

                responseStatus = llmRequest.response.Response.status;
                break;

            case LLMManager.PromptType.Chat :
                LLMChatRequest llmChatRequest = LLMManager.Instance.GetLLMChatRequest(llmChatRequestID);
                    
                if (llmChatRequest == null)
                {
                    Debug.LogError($"LLM chat request with ID: {llmChatRequestID} not found.");
                    OnExit("failedExit");
                    return;
                }
                if (llmChatRequest.chatResponse == null || llmChatRequest.chatResponse.ChatResponse == null)
                {
                    Debug.LogError($"LLM chat response from request: {llmChatRequestID} not found.");
                    OnExit("failedExit");
                    return;
                }
                
                responseStatus = llmChatRequest.chatResponse.ChatResponse.status;
                break;
        }
        
        OnExit(responseStatus == LLMResponseStatus.Success ? "completedExit" : "failedExit");
    }
}
