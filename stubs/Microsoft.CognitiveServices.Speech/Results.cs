// Stand-in for Azure Speech's results, event arguments and cancellation details, as filled by the local recognizer and synthesizer.
using System;
using System.Collections.Generic;

namespace Microsoft.CognitiveServices.Speech
{
    public enum ResultReason
    {
        NoMatch,
        Canceled,
        RecognizingSpeech,
        RecognizedSpeech,
        SynthesizingAudioCompleted
    }

    public enum CancellationReason
    {
        Error
    }

    public enum CancellationErrorCode
    {
        ConnectionFailure
    }

    public class WordLevelTimingResult
    {
        public string Word { get; internal set; }
        public long Offset { get; internal set; }
        public long Duration { get; internal set; }
    }

    public class DetailedSpeechRecognitionResult
    {
        public IEnumerable<WordLevelTimingResult> Words { get; internal set; }
    }

    public class SpeechRecognitionResult
    {
        private List<WordLevelTimingResult> words;

        public string Text { get; private set; }
        public ResultReason Reason { get; private set; }
        public long OffsetInTicks { get; private set; }
        internal string ErrorDetails { get; private set; }

        internal SpeechRecognitionResult(ResultReason reason, string text, long offset, List<WordLevelTimingResult> words, string errorDetails = null)
        {
            Reason = reason;
            Text = text;
            OffsetInTicks = offset;
            this.words = words;
            ErrorDetails = errorDetails;
        }

        // The one best hypothesis with its word timings (ticks from the start of the stream).
        public IEnumerable<DetailedSpeechRecognitionResult> Best()
        {
            if (words == null)
                return Array.Empty<DetailedSpeechRecognitionResult>();
            return new[] { new DetailedSpeechRecognitionResult { Words = words } };
        }

        internal SpeechRecognitionResult WithReason(ResultReason reason)
        {
            return new SpeechRecognitionResult(reason, Text, OffsetInTicks, words);
        }
    }

    public class SpeechRecognitionEventArgs : EventArgs
    {
        public SpeechRecognitionResult Result { get; }

        internal SpeechRecognitionEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }
    }

    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        /// <summary>
        /// This is always Error. The Azure Speech SDK also reports EndOfStream when stream input
        /// runs out, but this stub never raises Canceled at the end of the audio.
        /// </summary>
        public CancellationReason Reason => CancellationReason.Error;
        public string ErrorDetails => Result.ErrorDetails;

        internal SpeechRecognitionCanceledEventArgs(SpeechRecognitionResult result) : base(result)
        {
        }
    }

    public class CancellationDetails
    {
        public CancellationReason Reason { get; private set; }
        public CancellationErrorCode ErrorCode { get; private set; }
        public string ErrorDetails { get; private set; }

        public static CancellationDetails FromResult(SpeechRecognitionResult result)
        {
            // Every cancellation is reported as Error with ConnectionFailure, whatever caused it.
            // The SDK takes the reason and the error code from the result itself.
            return new CancellationDetails { Reason = CancellationReason.Error, ErrorCode = CancellationErrorCode.ConnectionFailure, ErrorDetails = result.ErrorDetails };
        }
    }

    public class SpeechSynthesisResult
    {
        public ResultReason Reason { get; internal set; }
        public byte[] AudioData { get; internal set; }
        internal string ErrorDetails { get; set; }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public CancellationReason Reason { get; private set; }
        public string ErrorDetails { get; private set; }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
        {
            return new SpeechSynthesisCancellationDetails { Reason = CancellationReason.Error, ErrorDetails = result.ErrorDetails };
        }
    }
}
