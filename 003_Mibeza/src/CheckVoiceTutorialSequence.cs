/*
 * Runs a spoken-response check around a recording dialog. It waits through up to three windows of
 * remindAfterSecs, plays the first and second reminder sections between them, and ends with the
 * success or fail section. The coroutine only polls voiceReceived and skipped, which event
 * handlers set. Both handlers also interrupt the animation manager, so a reminder that is playing
 * stops at once. When the voiceAlternativeInput setting is on, no listening starts, so a dialog
 * selection is the only way to end a wait early.
 */
using System.Collections;
using Mibeza;
using UnityEngine;
using UnityEngine.Serialization;
using Mibeza.Utility;

public class CheckVoiceTutorialSequence : Sequence
{
    [SerializeField] private Script script;

    [FormerlySerializedAs("reminderScriptSection")] [SerializeField]
    private string reminder1ScriptSection;

    [SerializeField] private string reminder2ScriptSection;
    [SerializeField] private string successScriptSection;
    [SerializeField] private string failScriptSection;

    [SerializeField] private Mibeza.UI.DialogUI recordingDialog;

    /// <summary>
    /// Length of each of the three waits; with the default of 10, a user who never speaks waits 30
    /// seconds, plus both reminder sections, before the fail section plays.
    /// </summary>
    [SerializeField] private float remindAfterSecs = 10;
    
    private Mibeza.Animation.AnimationManager animationManager;
    private AzureSpeechRecognitionManager speechRecognitionManager;

    /// <summary>
    /// Set by OnPhraseCompleted for any processed phrase, whatever its text.
    /// </summary>
    private bool voiceReceived;
    private bool isVoiceAlternateInputEnabled;
    /// <summary>
    /// Set by any dialog selection; it is tested first at the end, so a skip outranks a received
    /// voice.
    /// </summary>
    private bool skipped;

    public void Awake()
    {
        animationManager = Singleton<Mibeza.Animation.AnimationManager>.Instance;

        speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;

        // Swaps the serialized script for its version in the current language, so every section
        // looked up by ID below is localised.
        script = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, script);

        isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput", false);
    }

    protected override IEnumerator TimelineCR()
    {
        AppSettings.HardPauseAllowed = false;
        
        var waitForVoiceResult = AppSettings.Features.VoiceAvailable &&
                                 speechRecognitionManager.State ==
                                 AzureSpeechRecognitionManager.ListeningState.Listening;

        waitForVoiceResult = waitForVoiceResult && Application.HasUserAuthorization(UserAuthorization.Microphone);
        
        voiceReceived = false;

        
        //Show recording dialog
        float timer = 0.0f;
        recordingDialog.Show();

        // Polls once per frame, adding the frame's delta time, until a phrase arrives, the user
        // skips or the window runs out.
        while (!voiceReceived && timer < remindAfterSecs && !skipped)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        if (!voiceReceived && !skipped)
            yield return animationManager.PlaySection(script.GetSectionUsingID(reminder1ScriptSection));

        // Reset so the second window also lasts a full remindAfterSecs, counted after the reminder
        // ends.
        timer = 0.0f;
        
        while (!voiceReceived && timer < remindAfterSecs && !skipped)
        {
            yield return null;
            timer += Time.deltaTime;
        }
        
        if (!voiceReceived && !skipped)
            yield return animationManager.PlaySection(script.GetSectionUsingID(reminder2ScriptSection));

        timer = 0.0f;
        
        while (!voiceReceived && timer < remindAfterSecs && !skipped)
        {
            yield return null;
            timer += Time.deltaTime;
        }
        
        if (!skipped)
        {
            if (!voiceReceived)
            {
                yield return animationManager.PlaySection(script.GetSectionUsingID(failScriptSection));

                // After the fail section the dialog stays up until the user makes a selection; a
                // later phrase no longer ends this wait.
                yield return new WaitUntil(() => skipped);
                yield return recordingDialog.HideCR();
            }
            else
            {
                // Hidden without waiting, so the success section starts immediately.
                recordingDialog.Hide();
                yield return animationManager.PlaySection(script.GetSectionUsingID(successScriptSection));
            }
        }
        else
        {
            yield return recordingDialog.HideCR();
        }
    }

    private void OnEnable()
    {
        if (!isVoiceAlternateInputEnabled)
        {
            speechRecognitionManager?.StartListening();
            speechRecognitionManager?.PhraseProcessedEvent.AddListener(OnPhraseCompleted);
        }

        // The selection argument is ignored: any choice interrupts the current animation and
        // counts as a skip.
        recordingDialog.onSelection += _ =>
        {
            animationManager.Interrupt();
            skipped = true;
        };
    }

    private void OnDisable()
    {
        if (!isVoiceAlternateInputEnabled)
        {
            speechRecognitionManager.StopListening();
            speechRecognitionManager?.PhraseProcessedEvent.RemoveListener(OnPhraseCompleted);
            recordingDialog.onSelection = null;
        }
    }

    private void OnPhraseCompleted(string phrase)
    {
        voiceReceived = true;

        animationManager.Interrupt();
    }
}
