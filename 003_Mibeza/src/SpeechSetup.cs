/*
 * Debug panel for Azure recognition: its start and stop buttons drive the shared manager,
 * subscribe to final phrases and unsubscribe from them. It collects each final phrase on its own
 * line and copies the log into the textbox every frame. It can also play back the manager's full
 * recording.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpeechSetup : MonoBehaviour
{
    public TMP_Text textbox;
    public AudioSource audioSource;

    private AzureSpeechRecognitionManager azureSpeechRecognitionManager;
    private string message;

    

    private void Awake()
    {
        azureSpeechRecognitionManager = AzureSpeechRecognitionManager.Instance;
    }

    private void TryMatchPhraseIBM(string phrase)
    {
        textbox.text += phrase;
    }

    public void StartListeningAZURE()
    {
        azureSpeechRecognitionManager.StartListening();
        // Adds a listener on each call, so pressing start twice without stopping records every
        // phrase twice.
        azureSpeechRecognitionManager.PhraseProcessedEvent.AddListener(TryMatchPhraseAZURE);
    }

    public void StopListeningAZURE()
    {
        azureSpeechRecognitionManager.StopListening();
        azureSpeechRecognitionManager.PhraseProcessedEvent.RemoveListener(TryMatchPhraseAZURE);
    }

    public void ReplayRecordingAZURE()
    {
        // Null unless KeepFullRecording was on while recording.
        audioSource.clip = azureSpeechRecognitionManager.AudioRecording;
        audioSource.Play();
    }


    private void TryMatchPhraseAZURE(string phrase)
    {
        message += phrase + "\n";
    }

    private void Update()
    {
        // Overwrites the textbox every frame with the accumulated log.
        textbox.text = message;
    }
}
