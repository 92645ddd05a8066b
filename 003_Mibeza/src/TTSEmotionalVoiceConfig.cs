/*
 * Maps each LLM emotion to the TTS volume, rate and intensity range set for it in an asset.
 * OnEnable copies the serialized list into a dictionary, which the lookup methods read. An emotion
 * with no entry falls back to a default of full volume, rate 1 and intensity range 0.1 to 2.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "TTSRateVolumeMapping", menuName = "Mibeza/Voice/TTSRateVolumeMapping")]
public class TTSEmotionalVoiceConfig : ScriptableObject
{
    public List<TTSEmotionalVoiceConfigEntry> ttsEmotionalVoiceConfig;

    Dictionary<LLMEmotion, TTSEmotionalVoiceConfigEntry> llmToEmotionalVoiceConfigCached;

    public void OnEnable()
    {
        if (llmToEmotionalVoiceConfigCached == null)
        {
            llmToEmotionalVoiceConfigCached = new Dictionary<LLMEmotion, TTSEmotionalVoiceConfigEntry>();
        }
        else
        {
            llmToEmotionalVoiceConfigCached.Clear();
        }

        // Entries are applied in list order, so for a repeated emotion the last entry wins.
        ttsEmotionalVoiceConfig.ForEach((entry) =>
        {
            if (llmToEmotionalVoiceConfigCached.ContainsKey(entry.llmEmotion))
            {
                Debug.LogWarning($"Duplicated Key in llm to emotional voice config. Overwriting value for Key:{entry.llmEmotion}");
            }
            llmToEmotionalVoiceConfigCached[entry.llmEmotion] = entry;
        });
    }

    public (string volume, string rate) GetVoiceConfigByLLMEmotion(LLMEmotion llmEmotion)
    {
        var defaultEntry = TTSEmotionalVoiceConfigEntry.CreateDefaultEntry(llmEmotion);
        if (llmToEmotionalVoiceConfigCached.ContainsKey(llmEmotion))
        {
            Debug.LogWarning($"Duplicated Key in llm to emotional voice config. Overwriting value for Key:{llmEmotion}");
        }
        var entry = llmToEmotionalVoiceConfigCached.GetValueOrDefault(llmEmotion, defaultEntry);
        // Volume is returned as a percentage string, so 80 becomes "80%", and rate is returned as
        // its plain number text.
        string volume = entry.volume + "%";
        var rate = entry.rate.ToString();
        return (volume, rate);
    }

    public string ClampEmotionalIntensity(LLMEmotion llmEmotion, string currentIntensity)
    {
        var entry = llmToEmotionalVoiceConfigCached.GetValueOrDefault(llmEmotion,
            TTSEmotionalVoiceConfigEntry.CreateDefaultEntry(llmEmotion));
        // float.Parse throws on text that is not a number. For example, "2.5" with the default
        // range clamps to 2 and returns "2".
        var intensity = Mathf.Clamp(float.Parse(currentIntensity), entry.minIntensity, entry.maxIntensity);
        return intensity.ToString();
    }
}

[System.Serializable]
public struct TTSEmotionalVoiceConfigEntry
{
    public LLMEmotion llmEmotion;
    /// <summary>
    /// Range only limits the inspector sliders; values set in code are not bounded by it.
    /// </summary>
    [Range(0,100)]
    public float volume;
    [Range(0.5f,2f)]
    public float rate;
    [Range(0.1f,2f)]
    public float maxIntensity;
    [Range(0.1f,2f)]
    public float minIntensity;
    
    public static TTSEmotionalVoiceConfigEntry CreateDefaultEntry(LLMEmotion emotion)
    {
        return new TTSEmotionalVoiceConfigEntry()
        {
            llmEmotion = emotion,
            volume = 100f,
            rate = 1f,
            maxIntensity = 2f,
            minIntensity = 0.1f,
        };
    }
}
