// Stand-in for Azure Speech's SpeechSynthesizer: speaks the SSML's text with espeak-ng and returns the audio in the configured output format.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechSynthesizer : IDisposable
    {
        private const string Speaker = "espeak-ng";

        private readonly SpeechConfig config;

        // The audio is only returned, never played.
        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            config = speechConfig;
        }

        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml)
        {
            return Task.Run(() => Speak(ssml));
        }

        public void Dispose()
        {
        }

        private SpeechSynthesisResult Speak(string ssml)
        {
            if (!Wav.IsInstalled(Speaker))
                return Failed("espeak-ng is not installed: speech synthesis needs the Debian package espeak-ng");
            XElement speak;
            try
            {
                speak = XElement.Parse(ssml);
            }
            catch (Exception e)
            {
                return Failed("The SSML is not valid XML: " + e.Message);
            }

            // The voice's name starts with its language (en-US-JennyNeural); else the SSML's xml:lang.
            string voice = (string)speak.Descendants().FirstOrDefault(x => x.Name.LocalName == "voice")?.Attribute("name") ?? config.SpeechSynthesisVoiceName ?? "";
            var match = Regex.Match(voice, "^[a-zA-Z]{2,3}-[a-zA-Z]{2}");
            string language = (match.Success ? match.Value : (string)speak.Attribute(XNamespace.Xml + "lang") ?? "en-US").ToLowerInvariant();

            byte[] wav;
            // Only the SSML's text content is spoken, so prosody, breaks and other markup are
            // dropped; the real Azure service renders that markup.
            if (Wav.Run(Speaker, speak.Value, out wav, "-v", language, "--stdout") != 0
                && Wav.Run(Speaker, speak.Value, out wav, "-v", language.Split('-')[0], "--stdout") != 0)
                return Failed("espeak-ng has no voice for " + language);

            var pcm = Wav.Parse(wav, out int rate, out int channels);
            string format = config.OutputFormat.ToString();
            // Only the sample rate in the format name and whether the name starts with Riff shape
            // the output, whereas the real service also applies the format's codec, such as MP3.
            int target = int.Parse(Regex.Match(format, @"(\d+)Khz").Groups[1].Value) * 1000;
            var samples = Wav.Resample(Wav.ToSamples(pcm), rate, target);
            return new SpeechSynthesisResult
            {
                Reason = ResultReason.SynthesizingAudioCompleted,
                AudioData = Wav.Build(samples, target, format.StartsWith("Riff"))
            };
        }

        private static SpeechSynthesisResult Failed(string details)
        {
            return new SpeechSynthesisResult { Reason = ResultReason.Canceled, AudioData = new byte[0], ErrorDetails = details };
        }
    }
}
