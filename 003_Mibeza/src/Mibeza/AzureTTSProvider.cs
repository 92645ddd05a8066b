/*
 * Synthesizes speech for a line of text through the Azure Speech SDK and returns it as a Unity
 * AudioClip. GenerateAudioClip first resolves the Azure voice config for the voice key, falling
 * back to TTSService.fallbackLanguage and writing that choice back through the ref language.
 * MapEmotionData then turns the key/value metadata into a validated style, degree, volume and
 * rate. CreateSSML wraps the text with those settings, the synthesizer returns WAV bytes, and
 * AudioUtility converts them to a clip, with failures logged and reported as null.
 */
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using UnityEngine;
using System;
using System.Linq;
using Mibeza.Audio;
namespace Mibeza
{
    public class AzureTTSProvider : TTSProviderBase
    {
        /// <summary>
        /// Null comes back when the voice config, key, endpoint or voice name is missing, when
        /// synthesis is canceled or ends for any other reason, or when the try block throws, so
        /// callers must check for null.
        /// </summary>
        public override async Task<AudioClip> GenerateAudioClip(
            string text,
            string voiceKey,
            SerializableKeyValuePair[] emotionData,
            string language = "en")
        {
            // language is passed by ref, so after a fallback the xml:lang in the SSML below uses
            // the fallback language rather than the requested one.
            var voiceConfig = GetVoiceConfigWithLanguage<AzureVoiceProviderConfig>(voiceKey, ref language);
            if (voiceConfig == null)
            {
                Debug.LogError($"Voice config not found for voice: {voiceKey} and language: {language}");
                return null;
            }

            try
            {
                // Both values are read on every call, and each must be non-empty before a
                // SpeechConfig is built.
                string apiKey = NetworkConnections.ApiKey(NetworkConnections.Service.TTS_Azure);
                string endPoint = NetworkConnections.EndPoint(NetworkConnections.Service.TTS_Azure);
                if (string.IsNullOrEmpty(apiKey))
                {
                    Debug.LogError("Azure TTS API key is not configured");
                    return null;
                }
                if (string.IsNullOrEmpty(endPoint))
                {
                    Debug.LogError("Azure TTS endpoint is not configured");
                    return null;
                }

                SpeechConfig speechConfig = SpeechConfig.FromSubscription(apiKey, endPoint);

                // Verify voice name is actually set
                string voiceName = voiceConfig.name;
                if (string.IsNullOrEmpty(voiceName))
                {
                    Debug.LogError($"Voice name is null or empty for voice: {voiceKey}");
                    return null;
                }

                speechConfig.SpeechSynthesisVoiceName = voiceName;
                // RIFF output means AudioData is a complete WAV file with its header (24 kHz,
                // 16-bit, mono), which is the byte form handed to AudioUtility.ToAudioClip.
                speechConfig.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff24Khz16BitMonoPcm);

                // A null audio config keeps the SDK from playing to the default speaker, so the
                // audio exists only in the result; the using block disposes the synthesizer on
                // every path.
                using (var synthesizer = new SpeechSynthesizer(speechConfig, null))
                {
                    // The Azure voice name becomes the SSML voice name; null emotion metadata
                    // yields null voice data, and CreateSSML then writes default prosody.
                    string ssml = CreateSSML(text, voiceConfig.name, language, MapEmotionData<AzureVoiceEmotionData>(emotionData));
                    var result = await synthesizer.SpeakSsmlAsync(ssml);

                    if (result.Reason == ResultReason.SynthesizingAudioCompleted)
                    {
                        byte[] wavData = result.AudioData;

                        return AudioUtility.ToAudioClip(wavData, 0, "AzureTTS");
                    }
                    else if (result.Reason == ResultReason.Canceled)
                    {
                        var cancellation = SpeechSynthesisCancellationDetails.FromResult(result);
                        Debug.LogError($"Speech synthesis canceled: {cancellation.Reason}");
                        if (cancellation.Reason == CancellationReason.Error)
                        {
                            Debug.LogError($"Error details: {cancellation.ErrorDetails}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to generate audio clip: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Makes two passes over the profile's providers: first for an Azure entry listing the
        /// requested language, then for one listing the fallback language. For example, asking for
        /// "fr" on a profile whose only Azure entry lists "en" returns that config and changes
        /// language to "en". The `as` casts give null if the config is not an
        /// AzureVoiceProviderConfig.
        /// </summary>
        public override T GetVoiceConfigWithLanguage<T>(string voiceKey, ref string language)
        {
            var voiceProfile = TTSService.voiceBank.GetVoiceProfile(voiceKey);
            if (voiceProfile == null)
            {
                Debug.LogError($"Voice not found: {voiceKey}");
                return null;
            }

            // A copy is needed because a ref parameter cannot be captured by the lambdas below.
            string requestedLanguage = language;
            var azureConfig = voiceProfile.providers
                .FirstOrDefault(p => p.providerId == TTSProvider.Azure && p.languages.Contains(requestedLanguage))
                ?.config as AzureVoiceProviderConfig;

            if (azureConfig == null)
            {
                azureConfig = voiceProfile.providers
                    .FirstOrDefault(p => p.providerId == TTSProvider.Azure && p.languages.Contains(TTSService.fallbackLanguage))
                    ?.config as AzureVoiceProviderConfig;
                if (azureConfig != null)
                {
                    Debug.LogWarning($"Voice config not found for voice: {voiceKey} and language: {requestedLanguage}. Using fallback language: {TTSService.fallbackLanguage}");
                    language = TTSService.fallbackLanguage;
                }
            }

            if (azureConfig == null)
            {
                Debug.LogError($"Azure config not found for voice: {voiceKey} and language: {requestedLanguage}");
                return null;
            }

            return azureConfig as T;
        }

        /// <summary>
        /// Recognises the keys "emotion", "intensity", "volume" and "rate"; other keys are ignored,
        /// and a repeated key keeps its last value. Missing values get defaults and then pass
        /// through ValidateEmotionData, which sets every field. Null metadata returns null instead
        /// of defaults.
        /// </summary>
        public override T MapEmotionData<T>(SerializableKeyValuePair[] metaData)
        {
            if (metaData == null) return null;

            var emotionData = new AzureVoiceEmotionData();

            foreach (var pair in metaData)
            {
                switch (pair.key)
                {
                    case "emotion":
                        emotionData.style = pair.value;
                        break;
                    case "intensity":
                        emotionData.styleDegree = pair.value;
                        break;
                    case "volume":
                        if (int.TryParse(pair.value, out int volume))
                        {
                            emotionData.volume = volume;
                        }
                        else
                        {
                            emotionData.volume = 100;
                        }
                        break;
                    case "rate":
                        emotionData.rate = pair.value;
                        break;
                }
            }

            if (string.IsNullOrEmpty(emotionData.style))
            {
                emotionData.style = LLMEmotion.chat.ToString();
            }
            if (string.IsNullOrEmpty(emotionData.styleDegree))
            {
                emotionData.styleDegree = "1.0"; // Default neutral degree
            }
            // Zero counts as unset, so an explicit "0" volume also ends up as 100.
            if (emotionData.volume == 0)
            {
                emotionData.volume = 100; // Default neutral volume
            }
            if (string.IsNullOrEmpty(emotionData.rate))
            {
                emotionData.rate = "1";
            }

            // Validation clamps per emotion; for example, style "sad" with intensity "3" becomes
            // degree "1.5", the top of sad's range.
            AzureVoiceEmotionData validData = AzureEmotionData.ValidateEmotionData(emotionData);

            return validData as T;
        }

        /// <summary>
        /// Builds speak &gt; voice &gt; mstts:express-as &gt; prosody &gt; text, or speak &gt;
        /// voice &gt; prosody &gt; text when there is no style. The text is added as element
        /// content, so XML special characters are escaped. styledegree is left out when it is
        /// exactly "1.0". Example: style "cheerful", degree "1.2", volume 100 and rate "1.2" give
        /// express-as style="cheerful" styledegree="1.2" around prosody volume="100" rate="1.2".
        /// </summary>
        private string CreateSSML(string text, string voiceKey, string language, AzureVoiceEmotionData voiceData)
        {
            var ns = (System.Xml.Linq.XNamespace)"http://www.w3.org/2001/mstts";
            var voice = new System.Xml.Linq.XElement("voice",
                new System.Xml.Linq.XAttribute("name", voiceKey));

            if (!string.IsNullOrEmpty(voiceData?.style))
            {
                var express = new System.Xml.Linq.XElement(ns + "express-as",
                    new System.Xml.Linq.XAttribute("style", voiceData.style));

                if (!string.IsNullOrEmpty(voiceData.styleDegree) && voiceData.styleDegree != "1.0")
                {
                    express.Add(new System.Xml.Linq.XAttribute("styledegree", voiceData.styleDegree));
                }

                var prosody = new System.Xml.Linq.XElement("prosody",
                    new System.Xml.Linq.XAttribute("volume", voiceData?.volume.ToString() ?? "100"),
                    new System.Xml.Linq.XAttribute("rate", voiceData.rate ?? "1"),
                    text);

                express.Add(prosody);
                voice.Add(express);
            }
            else
            {
                // Reached when voiceData is null or has no style; volume then defaults to "100"
                // and rate to "1".
                var prosody = new System.Xml.Linq.XElement("prosody",
                    new System.Xml.Linq.XAttribute("volume", voiceData?.volume.ToString() ?? "100"),
                    new System.Xml.Linq.XAttribute("rate", voiceData?.rate ?? "1"),
                    text);
                voice.Add(prosody);
            }

            // XNamespace.Xml produces the xml:lang attribute, and the Xmlns declaration binds the
            // mstts prefix so that express-as serializes as mstts:express-as.
            var ssml = new System.Xml.Linq.XDocument(
                new System.Xml.Linq.XElement("speak",
                    new System.Xml.Linq.XAttribute("version", "1.0"),
                    new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xml + "lang", language),
                    new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "mstts", "http://www.w3.org/2001/mstts"),
                    voice
                )
            );

            return ssml.ToString();
        }
    }
}
