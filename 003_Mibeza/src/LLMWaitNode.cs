/*
 * Hands an LLM request ID and the wait settings to the LLMWait sequence from the bank; no exit is
 * taken here.
 */
using Mibeza;
using Mibeza.LLM;
using UnityEngine;
using XNode;

[CreateNodeMenu("LLM/LLM Wait"), NodeTint("#b668ba")]
public class LLMWaitNode : StepNode
{
    #region NODE SETUP

    [SerializeField] private LLMManager.PromptType promptType;

    public string llmRequestID;

    public string llmChatRequestID;

    public LLMWaitConfig llmWaitConfig;

    #endregion

    /*
     * --- NODE CONNECTIONS ---
     * INPUTS
     * enter => default node input
     *
     * OUTPUT PORTS
     * exit => default node exit
     */

    private const string SEQUENCE_NAME = "LLMWait";

    public override void OnEnter()
    {
        base.OnEnter();

        LLMWaitSequence instance = InstantiateSequenceFromBank<LLMWaitSequence>(SEQUENCE_NAME);

        instance.promptType = promptType;

        // Only the ID for the chosen prompt type is copied, so the sequence's other ID field keeps
        // its own value.
        switch (promptType)
        {
            case LLMManager.PromptType.Action:
                instance.llmRequestID = llmRequestID;
                break;
            case LLMManager.PromptType.Chat:
                instance.llmChatRequestID = llmChatRequestID;
                break;
        }

        instance.llmWaitConfig = llmWaitConfig;
    }
}
