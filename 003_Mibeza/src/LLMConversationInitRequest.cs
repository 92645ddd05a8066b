/*
 * Builds the opening request of a conversation from the selected customisation, the current
 * language, the user's avatar info, the customisation's initial chat message, and override values
 * taken from the current scenario session state. IsDataValid requires only customisation and
 * language to be non-empty.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Content;
using UnityEngine;
using Mibeza.Utility;
using I2.Loc;

[System.Serializable]
public class LLMConversationInitRequest : LLMConversationRequestBase
{
    [ReadOnly] public string customisation;
    [ReadOnly] public string lang;
    [ReadOnly] public string message;
    [ReadOnly] public AvatarManager.SimpleAvatarInfo userInfo;
    [ReadOnly] public Dictionary<string, object> overrides;

    const string INIT_MESSAGE = "chatInitialMessage";

    public void PrepareData(List<string> chatInitOverrides)
    {    
        customisation = ContentTracker.selectedCustomisationID;
        lang = LocalizationManager.CurrentLanguageCode;
        userInfo = AvatarManager.GetUserAvatarInfo();        
        message = CustomisationsStorage.GetCurrentCustomisationValue<string>(INIT_MESSAGE);
        
        overrides = new Dictionary<string, object>();
        if (chatInitOverrides != null && chatInitOverrides.Count > 0)
        {         
            // Each listed key is looked up in the session state, and keys with a null or empty
            // value are left out; a key repeated in the list makes Add throw.
            foreach (string key in chatInitOverrides)
            {
                string overrideValue = ScenarioManager.Instance.currentSession.GetState(key);
                if (!string.IsNullOrEmpty(overrideValue))
                {
                    overrides.Add(key, overrideValue);
                }            
            }
        }        
    }
    
    public override bool IsDataValid()
    {
        return !string.IsNullOrEmpty(customisation) && !string.IsNullOrEmpty(lang);
    }   
}
