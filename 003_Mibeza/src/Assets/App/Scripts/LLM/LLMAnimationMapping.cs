/*
 * Translates emotion labels coming from the LLM into facial animation emotions, using an
 * inspector-edited list that OnEnable copies into a dictionary. GetFacialByLLMEmotion reads only
 * that dictionary and falls back to Emotions.Neutral.
 */
using Mibeza.Avatars;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.App.Scripts.LLM
{
    [CreateAssetMenu(fileName = "LLMAnimationMapping", menuName = "Mibeza/LLM/LLMAnimationMapping")]
    public class LLMAnimationMapping : ScriptableObject
    {
        public List<LLMToFacialAnimationEmotionEntry> llmToFacialMapping;
        /// <summary>
        /// Built from llmToFacialMapping in OnEnable, so edits to the list take effect only after
        /// the asset is enabled again.
        /// </summary>
        private Dictionary<LLMEmotion, Emotions> llmToFacialMappingCached;

        public void OnEnable()
        {
            // The dictionary is reused and cleared so that entries removed from the list do not
            // linger.
            if(llmToFacialMappingCached == null)
                llmToFacialMappingCached = new Dictionary<LLMEmotion, Emotions>();
            else
                llmToFacialMappingCached.Clear();

            llmToFacialMapping.ForEach( (LLMToFacialAnimationEmotionEntry entry) => {
                if (llmToFacialMappingCached.ContainsKey(entry.llmEmotion))
                    Debug.LogWarning($"Duplicated Key in llm to facial mapping. Overwriting value for Key:{entry.llmEmotion}");

                // On a duplicate key the later list entry wins.
                llmToFacialMappingCached[entry.llmEmotion] = entry.facialEmotion;
            });
        }

        public Emotions GetFacialByLLMEmotion(LLMEmotion llmEmotion)
        {
            if(!llmToFacialMappingCached.ContainsKey(llmEmotion))
                Debug.LogWarning($"Key not available in the mapping: {llmEmotion}");

            // An unmapped emotion yields Emotions.Neutral after the warning.
            return llmToFacialMappingCached.GetValueOrDefault(llmEmotion, Emotions.Neutral);
        }

    }
}
