// Stand-in for Azure Speech's SpeechConfig, SourceLanguageConfig and their enums: keeps the settings the local recognizer and synthesizer read.
using System.Collections.Generic;

namespace Microsoft.CognitiveServices.Speech
{
    public enum PropertyId
    {
        SpeechServiceResponse_RequestWordLevelTimestamps,
        Speech_SegmentationSilenceTimeoutMs
    }

    // The local synthesizer reads the sample rate and the Riff/Raw prefix from the member's name.
    public enum SpeechSynthesisOutputFormat
    {
        Riff16Khz16BitMonoPcm,
        Riff24Khz16BitMonoPcm
    }

    public class SpeechConfig
    {
        private readonly Dictionary<PropertyId, string> properties = new Dictionary<PropertyId, string>();

        public string SubscriptionKey { get; private set; }
        public string SpeechSynthesisVoiceName { get; set; }
        internal SpeechSynthesisOutputFormat OutputFormat { get; private set; }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            return new SpeechConfig { SubscriptionKey = subscriptionKey };
        }

        public void SetProperty(PropertyId id, string value)
        {
            properties[id] = value;
        }

        internal string GetProperty(PropertyId id)
        {
            return properties.TryGetValue(id, out var value) ? value : "";
        }

        public void RequestWordLevelTimestamps()
        {
            SetProperty(PropertyId.SpeechServiceResponse_RequestWordLevelTimestamps, "true");
        }

        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format)
        {
            OutputFormat = format;
        }
    }

    // The local recognizer has only the US English model, whatever the language.
    public class SourceLanguageConfig
    {
        public static SourceLanguageConfig FromLanguage(string language)
        {
            return new SourceLanguageConfig();
        }
    }
}
