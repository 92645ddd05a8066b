using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mibeza.Voice
{
    // Bodies of the Google Cloud Text-to-Speech "text:synthesize" request and its response.

    /// <summary>
    /// What to say: plain text or SSML.
    /// </summary>
    public abstract class SynthesisInput
    {
    }

    public class SynthesisInputText : SynthesisInput
    {
        public string text;
    }

    public class SynthesisInputSSML : SynthesisInput
    {
        public string ssml;
    }

    public class VoiceSelectionParams
    {
        public string languageCode;
        public string name;
        [JsonConverter(typeof(StringEnumConverter))]
        public SsmlVoiceGender ssmlGender;
    }

    public class PostSynthesizeRequest
    {
        /// <summary>
        /// The audio format asked for. Nested so it does not hide the speech SDK's AudioConfig.
        /// </summary>
        public class AudioConfig
        {
            [JsonConverter(typeof(StringEnumConverter))]
            public AudioEncoding audioEncoding;
            public double pitch;
            public double sampleRateHertz;
            public double speakingRate;
            public double volumeGainDb;
        }

        public AudioConfig audioConfig;
        public SynthesisInput input;
        public VoiceSelectionParams voice;
    }

    public class PostSynthesizeResponse
    {
        /// <summary>
        /// The audio, base64 encoded.
        /// </summary>
        public string audioContent;
    }
}
