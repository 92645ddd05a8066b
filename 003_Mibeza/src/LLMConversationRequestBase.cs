using Mibeza.Content;
using I2.Loc;
using UnityEngine;
using Microsoft.CognitiveServices.Speech.Audio;
using Mibeza.Avatars;

public class LLMConversationRequestBase
{   
    //To avoid errors in serialization, abstract classes are not serialized.
    public virtual bool IsDataValid()
    {
        // Subclasses with no required fields inherit this permissive result.
        return true;
    }
}
