/*
 * A reply: its messages plus key/value metadata.
 */
using Mibeza;
using UnityEngine;

[System.Serializable]
public class LLMConversationReply
{
  public LLMConversationMessage[] data;
  public SerializableKeyValuePair[] meta;

  /// <summary>
  /// Returns the first exact key match's value, or null if meta is null, empty or lacks the key.
  /// </summary>
  public string GetMetaValue(string key)
  {
    if (meta != null && meta.Length > 0)
    {
      foreach (var pair in meta)
      {
        if (pair.key == key)
        {
          return pair.value;
        }
      }
    }

    return null;
  }
}
