/*
 * Sends an LLM request without waiting for it. The request is dispatched before the base enter
 * logic runs, and the node exits immediately. An LLMTriggered activity event is broadcast after
 * the exit.
 */
using Mibeza;
using Mibeza.LLM;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[CreateNodeMenu("LLM/LLM Trigger"), NodeTint("#b668ba")]
public class LLMTriggerNode : StepNode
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
        // Only the ID that matches promptType is sent; the other ID field is ignored.
        switch (promptType)
        {
            case LLMManager.PromptType.Action:
                LLMManager.Instance.SendActionRequest(llmRequestID);
                break;

            case LLMManager.PromptType.Chat:
                LLMManager.Instance.SendChatRequest(llmChatRequestID);
                break;
        }

        base.OnEnter();

        OnExit();

        EventsManager.Broadcast(new ActivityEvent { activity = Activity.LLMTriggered });
    }
}
