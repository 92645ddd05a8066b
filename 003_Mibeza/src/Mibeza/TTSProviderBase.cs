/*
 * Defines the contract every speech backend implements: make a clip from text, voice key and
 * emotion metadata, map that metadata, and resolve a voice config whose language may be replaced.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Mibeza
{
    public abstract class TTSProviderBase
    {
        public abstract Task<AudioClip> GenerateAudioClip(
            string text,
            string voiceKey,
            SerializableKeyValuePair[] emotionData,
            string language = "en");
        public abstract T MapEmotionData<T>(SerializableKeyValuePair[] emotionData) where T : VoiceEmotionData;
        public abstract T GetVoiceConfigWithLanguage<T>(string voiceKey, ref string language) where T : VoiceProviderConfig;
    }
}
