using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CognitiveServices.Speech;
using UnityEngine;

namespace Mibeza.Voice
{
    /// <summary>
    /// Synthesises speech with an Azure voice named directly (voices outside the TTS voice bank).
    /// The result is a RIFF WAV (24 kHz, 16 bit, mono), whose header callers read for channels
    /// and sample rate. The key and region come from the TTS_Azure network connection.
    /// </summary>
    public class AzureTextToSpeech : MonoBehaviour
    {
        /// <summary>
        /// Delivery of one line: the speaking style and its degree, and prosody volume and rate.
        /// </summary>
        [Serializable]
        public class Parameter
        {
            public string style;
            public string styleDegree;
            public string volume;
            public string rate;

            public Parameter(string style, string styleDegree, string volume, string rate)
            {
                this.style = style;
                this.styleDegree = styleDegree;
                this.volume = volume;
                this.rate = rate;
            }
        }

        [Serializable]
        public class AzureTTSVoice
        {
            [Tooltip("Azure voice name, e.g. en-GB-RyanNeural")]
            public string name;
            [Tooltip("Language of the voice, e.g. en-GB")]
            public string language;
            public Parameter emotionalParameter;
        }

        /// <summary>
        /// The voice ID is the Azure voice name; its language is the name's first two parts
        /// ("en-GB-RyanNeural" speaks "en-GB").
        /// </summary>
        public static AzureTTSVoice GetAzureTTSVoiceById(string voiceID)
        {
            string[] parts = (voiceID ?? "").Split('-');
            string language = parts.Length >= 2 ? parts[0] + "-" + parts[1] : AppSettings.CurrentLanguageCode;
            return new AzureTTSVoice { name = voiceID, language = language };
        }

        /// <summary>
        /// Returns the WAV bytes, or null (logged) when the connection is not configured or the
        /// synthesis fails.
        /// </summary>
        public async Task<byte[]> GetAzureTTSData(string text, AzureTTSVoice voice)
        {
            string apiKey = NetworkConnections.ApiKey(NetworkConnections.Service.TTS_Azure);
            string region = NetworkConnections.EndPoint(NetworkConnections.Service.TTS_Azure);
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(region))
            {
                Debug.LogError("Azure TTS key or endpoint is not configured");
                return null;
            }

            try
            {
                SpeechConfig speechConfig = SpeechConfig.FromSubscription(apiKey, region);
                speechConfig.SpeechSynthesisVoiceName = voice.name;
                speechConfig.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff24Khz16BitMonoPcm);

                using (var synthesizer = new SpeechSynthesizer(speechConfig, null))
                {
                    var result = await synthesizer.SpeakSsmlAsync(CreateSSML(text, voice));
                    if (result.Reason == ResultReason.SynthesizingAudioCompleted)
                        return result.AudioData;

                    var cancellation = SpeechSynthesisCancellationDetails.FromResult(result);
                    Debug.LogError($"Speech synthesis canceled: {cancellation.Reason} {cancellation.ErrorDetails}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Azure TTS failed: {e.Message}");
            }

            return null;
        }

        /// <summary>
        /// The text is escaped by XElement; the style wraps the prosody only when one is set, and
        /// a degree of "1.0" is left to the service's default.
        /// </summary>
        private static string CreateSSML(string text, AzureTTSVoice voice)
        {
            XNamespace mstts = "http://www.w3.org/2001/mstts";
            Parameter parameter = voice.emotionalParameter;

            var prosody = new XElement("prosody", text);
            if (!string.IsNullOrEmpty(parameter?.volume))
                prosody.Add(new XAttribute("volume", parameter.volume));
            if (!string.IsNullOrEmpty(parameter?.rate))
                prosody.Add(new XAttribute("rate", parameter.rate));

            var voiceElement = new XElement("voice", new XAttribute("name", voice.name ?? ""));
            if (!string.IsNullOrEmpty(parameter?.style))
            {
                var express = new XElement(mstts + "express-as", new XAttribute("style", parameter.style), prosody);
                if (!string.IsNullOrEmpty(parameter.styleDegree) && parameter.styleDegree != "1.0")
                    express.Add(new XAttribute("styledegree", parameter.styleDegree));
                voiceElement.Add(express);
            }
            else
            {
                voiceElement.Add(prosody);
            }

            var speak = new XElement("speak",
                new XAttribute("version", "1.0"),
                new XAttribute(XNamespace.Xml + "lang", string.IsNullOrEmpty(voice.language) ? "en-GB" : voice.language),
                new XAttribute(XNamespace.Xmlns + "mstts", mstts.NamespaceName),
                voiceElement);
            return speak.ToString();
        }
    }
}
