// Stand-in for Azure Speech's SpeechRecognizer and PhraseListGrammar: splits the audio at silences and recognises each utterance with pocketsphinx's US English model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechRecognizer : IDisposable
    {
        private const string Decoder = "pocketsphinx_continuous";
        private const string ModelDir = "/usr/share/pocketsphinx/model/en-us/en-us";
        private const double SpeechRms = 400;      // a 10 ms frame louder than this (16-bit RMS) is speech
        private const int PreRollFrames = 20;      // audio kept before the first loud frame
        private const int MinSpeechFrames = 10;    // shorter bursts are noise, not an utterance

        private readonly SpeechConfig config;
        private readonly PushAudioInputStream stream;
        private readonly object gate = new object();
        private CancellationTokenSource stop;
        private Task continuous = Task.CompletedTask;
        private volatile bool disposed;

        internal readonly PhraseListGrammar Phrases = new PhraseListGrammar();

        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;

        /// <summary>
        /// The source language and the subscription are ignored. Decoding always uses the local US
        /// English model at ModelDir, whereas the SDK sends the audio to the service in the
        /// configured language.
        /// </summary>
        public SpeechRecognizer(SpeechConfig speechConfig, SourceLanguageConfig sourceLanguageConfig, AudioConfig audioConfig)
        {
            config = speechConfig;
            stream = audioConfig.Stream;
        }

        public Task StartContinuousRecognitionAsync()
        {
            lock (gate)
            {
                if (stop == null || stop.IsCancellationRequested)
                {
                    var token = (stop = new CancellationTokenSource()).Token;
                    var previous = continuous;
                    continuous = Task.Run(() =>
                    {
                        previous.Wait();
                        Recognize(false, token);
                    });
                }
            }
            return Task.CompletedTask;
        }

        // Recognises what was already pushed, then ends.
        public Task StopContinuousRecognitionAsync()
        {
            lock (gate)
            {
                stop?.Cancel();
                return continuous;
            }
        }

        /// <summary>
        /// The SDK returns NoMatch after a stretch of initial silence. This stub instead keeps
        /// reading until a voiced utterance ends, the stream is closed, or the recognizer is
        /// disposed. A push stream that stays quiet and is never closed therefore never yields a
        /// result.
        /// </summary>
        public Task<SpeechRecognitionResult> RecognizeOnceAsync()
        {
            return Task.Run(() => Recognize(true, CancellationToken.None));
        }

        public void Dispose()
        {
            disposed = true;
            lock (gate)
            {
                stop?.Cancel();
            }
        }

        private SpeechRecognitionResult Recognize(bool once, CancellationToken token)
        {
            string missing = !Wav.IsInstalled(Decoder) ? "pocketsphinx is not installed: speech recognition needs the Debian packages pocketsphinx and pocketsphinx-en-us"
                : !Directory.Exists(ModelDir) ? "pocketsphinx-en-us is not installed: speech recognition needs its US English model (Debian package pocketsphinx-en-us)"
                : null;
            if (missing != null)
            {
                var failed = new SpeechRecognitionResult(ResultReason.Canceled, "", 0, null, missing);
                Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(failed));
                return failed;
            }

            int rate = stream.SampleRate;
            int frame = rate / 100;
            int silenceFrames = int.TryParse(config.GetProperty(PropertyId.Speech_SegmentationSilenceTimeoutMs), out int ms) ? ms / 10 : 50;
            var preRoll = new Queue<short[]>();
            var pending = new List<short>();
            List<short> utterance = null;
            long start = 0;
            int speech = 0, silent = 0, interimAt = 0;
            Task interim = Task.CompletedTask;
            SpeechRecognitionResult result = null;

            while (!disposed && result == null)
            {
                var samples = stream.Read(!token.IsCancellationRequested);
                if (samples != null)
                    pending.AddRange(samples);
                int used = 0;
                for (; used + frame <= pending.Count && !disposed; used += frame)
                {
                    var current = pending.GetRange(used, frame).ToArray();
                    stream.Position += frame;
                    double energy = 0;
                    foreach (var sample in current)
                        energy += (double)sample * sample;
                    bool voiced = Math.Sqrt(energy / frame) > SpeechRms;
                    if (utterance == null)
                    {
                        preRoll.Enqueue(current);
                        if (preRoll.Count > PreRollFrames)
                            preRoll.Dequeue();
                        if (!voiced)
                            continue;
                        utterance = new List<short>();
                        foreach (var earlier in preRoll)
                            utterance.AddRange(earlier);
                        preRoll.Clear();
                        start = stream.Position - utterance.Count;
                        speech = silent = interimAt = 0;
                    }
                    else
                    {
                        utterance.AddRange(current);
                    }
                    if (voiced)
                    {
                        speech++;
                        silent = 0;
                    }
                    else if (++silent >= silenceFrames)
                    {
                        var finished = Finish(utterance, start, speech, rate, interim);
                        utterance = null;
                        if (once && finished != null)
                        {
                            result = finished;
                            used += frame;
                            break;
                        }
                        continue;
                    }
                    // Every second of a running utterance, an interim hypothesis if the decoder is free.
                    if (utterance.Count - interimAt >= rate && interim.IsCompleted && speech >= MinSpeechFrames)
                    {
                        interimAt = utterance.Count;
                        var audio = utterance.ToArray();
                        long from = start;
                        interim = Task.Run(() =>
                        {
                            var partial = Decode(audio, rate, from, ResultReason.RecognizingSpeech);
                            if (partial.Text.Length > 0 && !disposed)
                                Recognizing?.Invoke(this, new SpeechRecognitionEventArgs(partial));
                        });
                    }
                }
                pending.RemoveRange(0, used);
                if (samples == null)
                    break;
            }
            // The end of the audio ends the open utterance.
            if (utterance != null && !disposed && result == null)
                result = Finish(utterance, start, speech, rate, interim);
            interim.Wait();
            return result ?? new SpeechRecognitionResult(ResultReason.NoMatch, "", 0, null);
        }

        // Decodes a finished utterance after any interim decode and raises its events; null for noise.
        private SpeechRecognitionResult Finish(List<short> utterance, long start, int speech, int rate, Task interim)
        {
            if (speech < MinSpeechFrames)
                return null;
            interim.Wait();
            var result = Decode(utterance.ToArray(), rate, start, ResultReason.RecognizedSpeech);
            if (disposed)
                return result;
            // Each final result with text is first raised again as a Recognizing event with the
            // same text. Interim events come at most once per second of audio, and only when no
            // other decode is running, unlike the SDK's steady stream of partial hypotheses.
            if (result.Text.Length > 0)
                Recognizing?.Invoke(this, new SpeechRecognitionEventArgs(result.WithReason(ResultReason.RecognizingSpeech)));
            Recognized?.Invoke(this, new SpeechRecognitionEventArgs(result));
            return result;
        }

        // pocketsphinx_continuous -time yes prints each word with its start and end in seconds.
        private static SpeechRecognitionResult Decode(short[] audio, int rate, long start, ResultReason reason)
        {
            string path = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid().ToString("N") + ".wav");
            byte[] output;
            try
            {
                File.WriteAllBytes(path, Wav.Build(Wav.Resample(audio, rate, 16000), 16000, true));
                Wav.Run(Decoder, "", out output, "-infile", path, "-time", "yes", "-logfn", "/dev/null");
            }
            finally
            {
                File.Delete(path);
            }
            long offset = start * TimeSpan.TicksPerSecond / rate;
            var words = new List<WordLevelTimingResult>();
            foreach (var line in Encoding.UTF8.GetString(output).Split('\n'))
            {
                var parts = line.Trim().Split(' ');
                if (parts.Length != 4 || parts[0].StartsWith("<") || parts[0].StartsWith("[")
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double from)
                    || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double to))
                    continue;
                int variant = parts[0].IndexOf('(');
                words.Add(new WordLevelTimingResult
                {
                    Word = variant > 0 ? parts[0].Substring(0, variant) : parts[0],
                    Offset = offset + (long)Math.Round(from * TimeSpan.TicksPerSecond),
                    Duration = (long)Math.Round((to - from + 0.01) * TimeSpan.TicksPerSecond)
                });
            }
            // The text is the decoder's dictionary words joined by single spaces. It has none of
            // the capitalisation or punctuation found in the SDK's display text.
            var text = string.Join(" ", words.ConvertAll(w => w.Word));
            if (text.Length == 0 && reason == ResultReason.RecognizedSpeech)
                reason = ResultReason.NoMatch;
            return new SpeechRecognitionResult(reason, text, offset, words);
        }
    }

    // Phrases are kept on the recognizer; the local decoder does not use them.
    public class PhraseListGrammar
    {
        private readonly List<string> phrases = new List<string>();

        public static PhraseListGrammar FromRecognizer(SpeechRecognizer recognizer)
        {
            return recognizer.Phrases;
        }

        public void AddPhrase(string text)
        {
            phrases.Add(text);
        }

        public void Clear()
        {
            phrases.Clear();
        }
    }
}
