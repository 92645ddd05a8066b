/*
 * Streams microphone audio to the Azure Speech SDK for continuous recognition and hands the
 * results to Unity code on the main thread. Init builds the recognizer on a push stream, and
 * StartListening starts recognition plus the RecordingHandler coroutine. Each frame that coroutine
 * copies new microphone samples, converts them to 16-bit PCM bytes and writes them into the push
 * stream. It can also keep a copy of the audio in a full-length clip. The SDK's handlers run off
 * the main thread, so they only enqueue text and results under two locks, and Update drains those
 * queues and raises the public events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mibeza;
using Mibeza.Utility;
using I2.Loc;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;
using UnityEngine.Networking;

public class AzureSpeechRecognitionManager : Singleton<AzureSpeechRecognitionManager>
{
    /// <summary>
    /// Candidate language models; ModelMap picks the first entry whose languageCode matches the
    /// active language.
    /// </summary>
    [SerializeField] private LanguageModelMap[] voiceModels;
    /// <summary>
    /// Newest text first, with older transcript text wrapped in a color tag; rebuilt by both
    /// recognition handlers.
    /// </summary>
    [HideInInspector] public string debugTranscript;
   
    public class OnPhraseSaid : CountableStringEvent
    {
    }

    public class OnPhraseProcessed : CountableStringEvent
    {
    }

    public delegate void OnInterimResultReceived(SpeechRecognitionResult result);

    public delegate void OnFinalResultReceived(SpeechRecognitionResult result);

    /// <summary>
    /// Phrases pushed into the recognizer's phrase list grammar when listening starts, and emptied
    /// by ClearPhrases.
    /// </summary>
    public List<string> phrasesList = new List<string>();
    public OnPhraseSaid PhraseSaidEvent = new OnPhraseSaid();
    /// <summary>
    /// Filled by RecognizingHandler on an SDK thread and drained by Update, both under
    /// phraseSaidLock.
    /// </summary>
    private Queue<string> phraseSaidQueue = new Queue<string>();
    private object phraseSaidLock = new object();
    public event OnInterimResultReceived onInterimResultReceived;
    private Queue<SpeechRecognitionResult> interimResultsQueue = new Queue<SpeechRecognitionResult>();
    public OnPhraseProcessed PhraseProcessedEvent = new OnPhraseProcessed();
    /// <summary>
    /// Filled by RecognizedHandler and drained by Update, both under phraseProcessedLock, which
    /// also guards finalResultsQueue.
    /// </summary>
    private Queue<string> phraseProcessedQueue = new Queue<string>();
    private object phraseProcessedLock = new object();
    public event OnFinalResultReceived onFinalResultReceived;
    private Queue<SpeechRecognitionResult> finalResultsQueue = new Queue<SpeechRecognitionResult>();

    public string ID => "azure";
    
    private AudioClip recordingClip;
    /// <summary>
    /// Microphone position already consumed; RecordingHandler reads from here up to the current
    /// position each frame.
    /// </summary>
    private int lastSample;

    private string microphoneID;
    /// <summary>
    /// Once set, Update keeps VoiceAvailable false, so no audio is written to the push stream.
    /// </summary>
    private bool serviceFailed;

    private SpeechRecognizer recognizer;
    private SpeechConfig config;
    private AudioConfig audioInput;
    private PushAudioInputStream pushStream;

    private bool speechInit;

    private string saidMessage;
    private string processedMessage;

    private AudioClip audioRecording;

    /// <summary>
    /// Example: at 48000 Hz, InitializeFullRecording allocates 600 * 48000 = 28,800,000 sample
    /// frames per channel.
    /// </summary>
    private int maxFullRecordingLengthSec = 600; // Max length is for 10min (so 600)
    /// <summary>
    /// Advanced by the float count of each chunk written, which counts every channel's samples.
    /// </summary>
    private int fullRecordingCurrentSampleOffset;
    private bool keepFullRecording;

    private ListeningState listeningState;
    public AudioClip AudioRecording => audioRecording;

    public bool KeepFullRecording
    {
        get => keepFullRecording;
        // Turning this on mid-session allocates the buffer at once, but only if a microphone clip
        // already exists to take the frequency and channels from.
        set
        {
            keepFullRecording = value;
            if (keepFullRecording && audioRecording == null && recordingClip != null)
                InitializeFullRecording();
        }
    }


    private LanguageModelMap ModelMap
    {
        get
        {
            // Falls back to the OS UI culture when the localization system has no language code
            // set.
            var languageID = CultureInfo.CurrentUICulture.Name;
            
            if (LocalizationManager.CurrentLanguageCode is { Length: > 0 })
                languageID = LocalizationManager.CurrentLanguageCode;
                
            // Array.Find returns the first match in array order, so earlier entries win over
            // later, more general ones.
            var map = Array.Find(voiceModels, x => languageID.IsLike(x.languageCode));

            if (map == null)
            {
                Debug.LogError("Cannot find a match for the voice model - have you set a * default?");
                return null;
            }

            BSLogger.Log($"Speech recognition languageID {languageID}", BSLogger.LogClassification.Info);

            return map;
        }
    }

    public ListeningState State => listeningState;

    public enum ListeningState
    {
        NotActive,
        Listening,
        Completed,
        Error
    }

    public void Init()
    {
        // Re-initialising first detaches and disposes any existing recognizer so handlers are not
        // registered twice.
        if (speechInit)
            CloseSpeechRecognition();

        // Without internet the service is marked failed, so VoiceAvailable stays false and
        // recording runs without recognition.
        if (!AppSettings.Features.Internet)
        {
            serviceFailed = true;
            return;
        }

        {
            try
            {
                // Any exception here, including a NullReferenceException when ModelMap finds no
                // match, is caught below and marks the service failed.
                config = SpeechConfig.FromSubscription(NetworkConnections.ApiKey(NetworkConnections.Service.SpeechToText), NetworkConnections.EndPoint(NetworkConnections.Service.SpeechToText));
                // Asks the service to include per-word timing in the results passed to
                // onInterimResultReceived and onFinalResultReceived.
                config.RequestWordLevelTimestamps();

                // Create an audio input stream
                pushStream = AudioInputStream.CreatePushStream();

                // Create an Audio config to specify the input stream
                audioInput = AudioConfig.FromStreamInput(pushStream);

                // set the language of the config
                var sourceLanguageConfig = SourceLanguageConfig.FromLanguage(ModelMap.azureLanguageCode);

                // Create the speech recognizer
                recognizer = new SpeechRecognizer(config, sourceLanguageConfig, audioInput);

                recognizer.Recognized += RecognizedHandler;
                recognizer.Recognizing += RecognizingHandler;
                recognizer.Canceled += CanceledHandler;

                // ModelMap is evaluated again here, so the lookup and its log line run a second
                // time.
                BSLogger.Log($"Azure Speech Recognition Initiated - with: {ModelMap.azureLanguageCode}", BSLogger.LogClassification.Info);
                speechInit = true;
            }
            catch (Exception ex)
            {
                Debug.LogError("Azure speech recognition manager failed because: " + ex.Message);
                serviceFailed = true;
                return;
            }
        }
    }

    private void CloseSpeechRecognition()
    {
        if (recognizer != null)
        {
            recognizer.Recognizing -= RecognizingHandler;
            recognizer.Recognized -= RecognizedHandler;
            recognizer.Canceled -= CanceledHandler;
            // Closing the push stream ends the audio input before the recognizer is disposed.
            pushStream.Close();
            recognizer.Dispose();
            recognizer = null;
        }

        listeningState = ListeningState.NotActive;
        speechInit = false;
    }

    private void Update()
    {
        // Recomputed every frame, so a cancellation error or loss of internet stops audio being
        // pushed from the next frame on.
        AppSettings.Features.VoiceAvailable = !serviceFailed && AppSettings.Features.Internet && AppSettings.VoiceRecognitionAllowed;

        // The count is read without the lock as a cheap check; the queue is only iterated and
        // cleared while holding the lock the handlers use.
        if (phraseSaidQueue.Count > 0)
        {
            lock (phraseSaidLock)
            {
                foreach (var msg in phraseSaidQueue)
                    PhraseSaidEvent.Invoke(msg);

                phraseSaidQueue.Clear();
            }
        }
        
        //interim results
        if (interimResultsQueue.Count > 0)
        {
            // Uses phraseSaidLock because RecognizingHandler fills this queue under the same lock.
            lock (phraseSaidLock)
            {
                foreach (var msg in interimResultsQueue)
                    onInterimResultReceived?.Invoke(msg);

                interimResultsQueue.Clear();
            }
        }
        
        if (phraseProcessedQueue.Count > 0)
        {
            lock (phraseProcessedLock)
            {
                foreach (var msg in phraseProcessedQueue)
                    PhraseProcessedEvent.Invoke(msg);

                phraseProcessedQueue.Clear();
            }
        }
        
        //final results
        if (finalResultsQueue.Count > 0)
        {
            // Uses phraseProcessedLock, matching RecognizedHandler, which fills this queue.
            lock (phraseProcessedLock)
            {
                foreach (var msg in finalResultsQueue)
                    onFinalResultReceived?.Invoke(msg);

                finalResultsQueue.Clear();
            }
        }
    }

    private void OnDisable()
    {
        CloseSpeechRecognition();
    }

    public void StartListening()
    {
        // While the speechControl setting is on and a session is already running, a repeat call
        // only restarts the full-recording buffer instead of starting a second coroutine.
        if (ConfigManager.GetBool("speechControl") && listeningState == ListeningState.Listening)
        {
            if (KeepFullRecording)
                InitializeFullRecording();
            return;
        }

        // Lazy setup: the first call initialises the recognizer, and later calls reuse it.
        if (recognizer == null)
            Init();

        listeningState = ListeningState.Listening;

        if (AppSettings.Features.VoiceAvailable && recognizer != null)
        {
            // Phrases are added before recognition starts; the start call is not awaited.
            AddPhrases();
            recognizer.StartContinuousRecognitionAsync().ConfigureAwait(false);
        }

        // The coroutine runs even when recognition is unavailable, so the full recording can still
        // be captured.
        StartCoroutine(RecordingHandler());
    }

    public void StopListening()
    {
        // While speechControl is on, stopping is ignored and the session keeps running.
        if (ConfigManager.GetBool("speechControl"))
            return;

        listeningState = ListeningState.Completed;

        if (BSMicrophone.Instance.IsRecording())
        {
            BSMicrophone.Instance.End();
            // Resetting to zero matches a restarted microphone clip, whose position begins again
            // at zero.
            lastSample = 0;
        }

        // Clears the phrase list on the recognizer and the local list, so callers must refill
        // phrasesList before the next StartListening.
        ClearPhrases();

        recognizer?.StopContinuousRecognitionAsync().ConfigureAwait(false);
    }

    private void InitializeFullRecording()
    {
        // Takes its size and format from recordingClip, so it must only be called after the
        // microphone clip exists.
        audioRecording = AudioClip.Create("fullRecording", maxFullRecordingLengthSec * recordingClip.frequency, recordingClip.channels, recordingClip.frequency, false);
        fullRecordingCurrentSampleOffset = 0;
    }

    private IEnumerator RecordingHandler()
    {
        recordingClip = BSMicrophone.Instance.StartMicrophone();

        if (KeepFullRecording)
            InitializeFullRecording();

        while (listeningState == ListeningState.Listening && BSMicrophone.Instance.IsRecording())
        {
            // Ends the microphone once the full-recording offset has passed the buffer's length.
            if (keepFullRecording && fullRecordingCurrentSampleOffset > audioRecording.samples || !BSMicrophone.Instance.IsRecording())
            {
                BSMicrophone.Instance.End();
                yield break;
            }

            // Yields before reading so at least one frame of audio has accumulated.
            yield return null;

            var pos = BSMicrophone.Instance.GetPosition();
            // Example: lastSample 1000 and pos 1480 on a mono clip gives 480 new floats. When pos
            // is not ahead of lastSample, nothing is read and lastSample is simply moved to pos.
            var diff = pos - lastSample;

            if (diff > 0 && listeningState == ListeningState.Listening)
            {
                // GetData fills interleaved samples, so the buffer holds diff frames times the
                // channel count.
                var samples = new float[diff * recordingClip.channels];
                recordingClip.GetData(samples, lastSample);

                //Serialised for Azure
                var ba = ConvertAudioClipDataToInt16ByteArray(samples);

                // Audio reaches Azure only while the service is usable; capture into the full
                // recording below does not depend on this.
                if (AppSettings.Features.VoiceAvailable && ba.Length > 0 && AppSettings.Features.Internet)
                    pushStream.Write(ba);

                if (audioRecording != null) //Capture full recording for reporting
                {
                    // The offset counts floats, including every channel's samples, and is advanced
                    // by the chunk's float length.
                    audioRecording.SetData(samples, fullRecordingCurrentSampleOffset);
                    fullRecordingCurrentSampleOffset += samples.Length;
                }

            }

            lastSample = pos;
        }
    }

    private void RecognizingHandler(object sender, SpeechRecognitionEventArgs e)
    {
        // Runs on an SDK thread, so it only records state and enqueues under the lock; Update
        // raises the events on the main thread.
        lock (phraseSaidLock)
        {
            // Interim hypothesis text; each update is queued, so PhraseSaidEvent can fire several
            // times for one utterance.
            saidMessage = e.Result.Text;
            this.debugTranscript = saidMessage + "\n<color=#658DA6>"  + this.debugTranscript + "</color>";
            this.phraseSaidQueue.Enqueue(saidMessage);
            this.interimResultsQueue.Enqueue(e.Result);
        }
    }

    private void RecognizedHandler(object sender, SpeechRecognitionEventArgs e)
    {
        lock (phraseProcessedLock)
        {
            // Final text for an utterance; this feeds PhraseProcessedEvent, which
            // SpeechButtonController listens to.
            processedMessage = e.Result.Text;
            this.debugTranscript = processedMessage + "\n<color=#658DA6>" + this.debugTranscript + "</color>";
            phraseProcessedQueue.Enqueue(processedMessage);
            finalResultsQueue.Enqueue(e.Result);
        }
    }

    private void CanceledHandler(object sender, SpeechRecognitionCanceledEventArgs e)
    {
        // Only error cancellations while internet is on count as failures; other cancellation
        // reasons leave the state unchanged.
        if (e.Reason == CancellationReason.Error && AppSettings.Features.Internet) //Don't call it an error if internet is off
        {
            // Setting Error stops RecordingHandler's loop on its next check, and serviceFailed
            // disables VoiceAvailable in the next Update.
            listeningState = ListeningState.Error;
            serviceFailed = true;
            Debug.LogError("Azure speech recognition manager failed because: " + e.ErrorDetails);
        }
    }

    private void AddPhrases()
    {
        if (phrasesList == null || phrasesList.Count == 0)
            return;

        // Uses the Speech SDK phrase list grammar to bias recognition toward these phrases.
        var grammar = PhraseListGrammar.FromRecognizer(recognizer);
        foreach (var phrase in phrasesList)
            grammar.AddPhrase(phrase);
    }

    public void ClearPhrases()
    {
        // When the list is already empty the grammar is left as is.
        if (phrasesList == null || phrasesList.Count == 0 || recognizer == null)
            return;

        var grammar = PhraseListGrammar.FromRecognizer(recognizer);
        grammar.Clear();
        phrasesList.Clear();
    }

    private byte[] ConvertAudioClipDataToInt16ByteArray(float[] data)
    {
        const int bytesPerSample = 2;
        // Scales [-1, 1] floats to 16-bit range. Example: 0.5f * 32767 = 16383.5, which
        // Convert.ToInt16 rounds to the even value 16384.
        const short floatToShortScale = short.MaxValue;
        var memoryStream = new MemoryStream();
        int index;

        for (index = 0; index < data.Length; index++)
            memoryStream.Write(BitConverter.GetBytes(Convert.ToInt16(data[index] * floatToShortScale)), 0,
                bytesPerSample);

        var dataToDispose = memoryStream.ToArray();
        memoryStream.Dispose();

        return dataToDispose;
    }
}
