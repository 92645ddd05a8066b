/*
 * Gathers tips from LLM tip messages into a dictionary and publishes a copy to
 * LLMConversationSequence.currentTips, stamped with the current exchange id. Later messages
 * overwrite earlier keys. The dictionary is not cleared between SetTips calls, so tips build up
 * across exchanges. It also builds the localisation key for each tip's title.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    public class LLMConversationHelpScreenConfig : LLMConversationActivityData
    {
        public Dictionary<string, string> tips = new Dictionary<string, string>();
        
        /// <summary>
        /// For example, ("grammar", "short") gives "dialog/help/grammar/short/title".
        /// </summary>
        public string TitleLocalisationKey(string type, string subtype)
        {
            return $"dialog/help/{type}/{subtype}/title";
        }

        public void SetTips(LLMConversationMessage[] messages)
        {
            foreach (LLMConversationMessage message in messages)
            {
                // Only tip messages with an empty name are read, and the type must match the enum
                // name "tip" exactly, including case.
                if (message.messageType == LLMMessageType.tip.ToString() && string.Equals(message.name, ""))
                {
                    // Content must be a JSON object of string values. This call has no catch, so a
                    // parse error leaves SetTips before SaveTips runs.
                    Dictionary<string, string> tips = JsonConvert.DeserializeObject<Dictionary<string, string>>(message.content);
                    
                    foreach (KeyValuePair<string, string> tip in tips)
                    {
                        // A duplicate key is overwritten, so the last message to supply a key
                        // wins.
                        if (!this.tips.ContainsKey(tip.Key))
                        {
                            this.tips.Add(tip.Key, tip.Value);
                        }
                        else
                        {
                            this.tips[tip.Key] = tip.Value;
                        }
                    }
                }
            }
            
            SaveTips();
        }

        public override bool IsValid()
        {
            return llmConversationUI != null;
        }
        
        public void SaveTips()
        {
            // currentTips is replaced on every call, so an empty tip set publishes exchangeId -1
            // with no tips.
            LLMConversationSequence.currentTips = new LLMHelpTips();

            if (tips == null || tips.Count == 0)
            {
                return;
            }
            
            LLMConversationSequence.currentTips.exchangeId = LLMConversationSequence.currentExchangeId;
            // A copy is published so later changes to this config's dictionary do not change the
            // published tips.
            LLMConversationSequence.currentTips.tips = new Dictionary<string, string>(tips);
        }
    }
    
    [System.Serializable]
    public class LLMHelpTips
    {
        /// <summary>
        /// -1 means no tips have been published for any exchange.
        /// </summary>
        public int exchangeId = -1;
        public Dictionary<string, string> tips = new Dictionary<string, string>();
    }
}
