/*
 * Keeps the user's answer text in the session state named by stateID. The text comes either from
 * final speech-recognition results or, when voiceAlternativeInput is on, from the latest typed
 * transcript entry at the end of a recording.
 */
using Mibeza;
using Mibeza.Utility;
using Microsoft.CognitiveServices.Speech;
using UnityEngine;

public class SaveTranscriptToStateAddon : MonoBehaviour
{
    public string stateID;
    private string transcript;
    private bool alternativeVoiceInput;
    private RecordingSequence recordingSequence;

    private void Awake()
    {
        alternativeVoiceInput = ConfigManager.GetBool("voiceAlternativeInput", false);
        // The config flag is read only once, here, so OnDestroy unsubscribes from the same source.
        if (alternativeVoiceInput)
        {
            // Finds any RecordingSequence in the scene, not necessarily a parent.
            recordingSequence = FindObjectOfType<RecordingSequence>();
            recordingSequence.OnRecordingFinished += OnTypedInTranscriptReceived;
        }
        else
        {
            Singleton<AzureSpeechRecognitionManager>.Instance.onFinalResultReceived += OnPhraseCompleted;
        }
    }

    private void OnPhraseCompleted(SpeechRecognitionResult result)
    {
        // Empty results add no space, and each call stores the whole transcript so far rather than
        // just the new phrase.
        bool isNotPartOfPhrase = !string.IsNullOrEmpty(result.Text);
        transcript += result.Text + (isNotPartOfPhrase ? " " : "");
        Singleton<ScenarioManager>.Instance.currentSession.SetState(stateID, transcript);
    }

    private void OnTypedInTranscriptReceived()
    {
        transcript = RecordingSequence.GetTheMostRecentEntryInTranscript();
        Singleton<ScenarioManager>.Instance.currentSession.SetState(stateID, transcript);
    }

    private void OnDestroy()
    {
        if (alternativeVoiceInput)
        {
            recordingSequence.OnRecordingFinished -= OnTypedInTranscriptReceived;
        }
        else
        {
            Singleton<AzureSpeechRecognitionManager>.Instance.onFinalResultReceived -= OnPhraseCompleted;
        }
    }
}
