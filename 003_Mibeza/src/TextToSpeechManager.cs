/*
 * Prepares parameters for emotion-styled Azure speech synthesis and passes synthesis requests to a
 * serialized AzureTextToSpeech component. BuildParam maps an emotion string onto the configured
 * Azure style and style degree, and GetTTSData returns the audio bytes from that component.
 */
using Mibeza;
using Mibeza.Utility;
using Mibeza.Voice;
using System;
using System.Threading.Tasks;
using UnityEngine;


    public class TextToSpeechManager : Singleton<TextToSpeechManager>
    {
        [SerializeField] private TTSEmotionalVoiceConfig ttsEmotionalVoiceConfig;
        [SerializeField] private AzureTextToSpeech azureTextToSpeech;

        public AzureTextToSpeech.Parameter BuildParam(string emotionValue, string emotionIntensityValue)
        {
            // Unparseable or unknown emotion strings fall back to Neutral.
            var emotionEnum = Enum.TryParse<LLMEmotion>(emotionValue, out var result) ? result : LLMEmotion.Neutral;

            // A null intensity is passed through unchanged; otherwise it is clamped to the range
            // set for that emotion.
            if (emotionIntensityValue != null)
                emotionIntensityValue = ttsEmotionalVoiceConfig.ClampEmotionalIntensity(emotionEnum, emotionIntensityValue);

            var (ttsEmotionOutstr, ttsStyleDegreeOutstr) = ttsEmotionalVoiceConfig.GetVoiceConfigByLLMEmotion(emotionEnum);

            // The raw emotion string is passed on, not the parsed enum, so an unknown value still
            // appears alongside the Neutral style.
            return new AzureTextToSpeech.Parameter(
                emotionValue,
                emotionIntensityValue,
                ttsEmotionOutstr,
                ttsStyleDegreeOutstr
            );
        }

        public async Task<byte[]> GetTTSData(String text, AzureTextToSpeech.AzureTTSVoice azureTTSVoiceMetaData)
        {
            // Awaits the component's call and returns its audio data unchanged.
            return await azureTextToSpeech.GetAzureTTSData(text, azureTTSVoiceMetaData);
        }
    }
