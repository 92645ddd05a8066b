/*
 * Activity data that counts as valid only once an LLMConversationUI is assigned.
 */
using Mibeza.Activities;

public class LLMConversationActivityData : ActivityData
{
  public LLMConversationUI llmConversationUI;
  
  public override bool IsValid()
  {
    return llmConversationUI != null;
  }
}
