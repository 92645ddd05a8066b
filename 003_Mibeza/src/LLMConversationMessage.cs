/// <summary>
/// One reply message: its text, a name and a message type.
/// </summary>
[System.Serializable]
public class LLMConversationMessage
{
  public string content;
  public string name;
  public string messageType;
}
