/*
 * Stores the result of an earlier LLM request in the session, then exits at once. promptType picks
 * which lookup is used: Action reads llmRequestID, and Chat reads llmChatRequestID. The response
 * is saved under its request ID, and the session is written to local storage, only when the
 * request and its response both exist. Otherwise nothing is saved, but the node still exits.
 */
using Mibeza;
using Mibeza.LLM;
using UnityEngine;
using XNode;

[NodeTint("#b668ba"), CreateNodeMenu("LLM/LLM Process response")]
public class LLMProcessResponseNode : StepNode
{
    #region NODE SETUP

    [SerializeField] private LLMManager.PromptType promptType;

    public string llmRequestID;

    public string llmChatRequestID;

    #endregion

    /*
     * --- NODE CONNECTIONS ---
     * INPUTS
     * enter => default node input
     *
     * OUTPUT PORTS
     * exit => default node exit
     */

    public override void OnEnter()
    {
        base.OnEnter();

        switch (promptType)
        {
            case LLMManager.PromptType.Action:
                LLMRequest llmRequest = LLMManager.Instance.GetLLMRequest(llmRequestID);

                // The null-conditional covers a request that cannot be found; a request whose
                // response is still null is skipped the same way.
                if (llmRequest?.response.Response != null)
                {
                    llmRequest.response.Response.SaveResponse(llmRequest.requestID);

                    ScenarioManager.Instance.SaveCurrentSessionToLocalStorage();
                }

                break;

            case LLMManager.PromptType.Chat:
                LLMChatRequest llmChatRequest = LLMManager.Instance.GetLLMChatRequest(llmChatRequestID);

                if (llmChatRequest?.chatResponse.ChatResponse != null)
                {
                    llmChatRequest.chatResponse.ChatResponse.SaveResponse(llmChatRequest.chatRequestID);

                    ScenarioManager.Instance.SaveCurrentSessionToLocalStorage();
                }

                break;
        }

        OnExit();
    }
}
