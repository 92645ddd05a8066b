/*
 * Transcribes one WAV file with the Azure Speech SDK. Setup builds the speech configuration and
 * source language, filling any null argument with a built-in default. Setup must run before
 * GetTranscriptionForWAV, which otherwise logs an error and returns null. Transcription runs a
 * single recognition pass over the file and returns the result only when speech was recognized,
 * logging the reason in other cases. An extension method turns a recognized result's best
 * alternative into word timings in seconds.
 */
using System;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Mibeza.Voice
{
    public class SyncAzureSpeechToTextService
    {
        private SpeechConfig config;
        private SourceLanguageConfig sourceLanguageConfig;

        private const string DefaultSubscriptionKey = "YOUR_SPEECH_SUBSCRIPTION_KEY";
        private const string DefaultSubscriptionRegion = "westeurope";
        private const string DefaultModel = "en-GB";

        public void Setup(string subscriptionKey = null, string subscriptionRegion = null, string selectedModel = null)
        {
            config = SpeechConfig.FromSubscription(
                subscriptionKey ?? DefaultSubscriptionKey,
                subscriptionRegion ?? DefaultSubscriptionRegion);

            // Word-level timestamps give each recognized word the Offset and Duration that
            // GetWordTimingsFromBestResult converts to seconds.
            config.SetProperty(PropertyId.SpeechServiceResponse_RequestWordLevelTimestamps, "true");
            // The 5000 ms silence timeout lets a speaker pause up to five seconds before the
            // recognizer ends the phrase.
            config.SetProperty(PropertyId.Speech_SegmentationSilenceTimeoutMs, "5000");

            sourceLanguageConfig = SourceLanguageConfig.FromLanguage(selectedModel ?? DefaultModel);
        }

        public async Task<SpeechRecognitionResult> GetTranscriptionForWAV(string clipPath)
        {
            // Setup always assigns config, so a null config means Setup has not been called on
            // this instance.
            if (config == null || config.SubscriptionKey == null)
            {
                Debug.LogError("Looks like you haven't called setup on the service");
                return null;
            }

            using AudioConfig audioInput = AudioConfig.FromWavFileInput(clipPath);

            // Both the recognizer and the audio input are disposed when the method returns; the
            // returned result is used after they are gone.
            using var recognizer = new SpeechRecognizer(config, sourceLanguageConfig, audioInput);

            // RecognizeOnceAsync ends at the first phrase, so speech after a long pause in the
            // file is not in the result.
            var result = await recognizer.RecognizeOnceAsync();
            if (result.Reason == ResultReason.RecognizedSpeech)
            {
                Debug.Log($"RECOGNIZED: Text={result.Text}");
                return result;
            }
            else if (result.Reason == ResultReason.NoMatch)
            {
                Debug.Log($"NOMATCH: Speech could not be recognized.");
            }
            else if (result.Reason == ResultReason.Canceled)
            {
                // Cancellation details are read only for Canceled results; an Error reason also
                // logs the service's error code and details.
                var cancellation = CancellationDetails.FromResult(result);
                Debug.Log($"CANCELED: Reason={cancellation.Reason}");

                if (cancellation.Reason == CancellationReason.Error)
                {
                    Debug.Log($"CANCELED: ErrorCode={cancellation.ErrorCode}");
                    Debug.Log($"CANCELED: ErrorDetails={cancellation.ErrorDetails}");
                    Debug.Log($"CANCELED: Did you update the subscription info?");
                }
            }

            // NoMatch, Canceled and any other reason all end here, so callers get only null and
            // must use the log to learn why.
            return null;
        }
    }

    public static class SyncAzureSpeechToTextServiceExtensions
    {
        public static List<VoiceMetadata.WordTiming> GetWordTimingsFromBestResult(this SpeechRecognitionResult result)
        {
            var timings = new List<VoiceMetadata.WordTiming>();
            // The first entry that Best() returns is taken as the best alternative; when Best()
            // gives null, an empty list is returned.
            var bestResult = result.Best()?.ToList()[0];

            if (bestResult == null)
                return timings;

            foreach (var word in bestResult.Words)
            {
                // 1 timespan TimeSpan = 1.0 / TimeSpan.TicksPerSecond;
                // 1 whole second      = 1.0 
                // so TimeSpan unit   =~ 1 / 10000000
                float wordStartTime = (float)TimeSpan.FromTicks(word.Offset).TotalSeconds;
                float wordDuration = (float)TimeSpan.FromTicks(word.Duration).TotalSeconds;

                // For example, an Offset of 15,000,000 ticks and a Duration of 4,000,000 ticks
                // give a startTime of 1.5 and an endTime of 1.9 seconds.
                timings.Add(new VoiceMetadata.WordTiming(){
                    text = word.Word,
                    startTime = wordStartTime,
                    endTime = wordStartTime + wordDuration,
                });
            }

            return timings;
        }
    }
}
