/*
 * Turns a transcript held in session state into spoken audio when the node is entered, then stores
 * the clip on one speech part of a script asset. ProduceAudio reads the transcript and two emotion
 * states, then asks either the TextToSpeechManager (Azure) or the ElevenLabs manager for audio,
 * depending on ttsService. On success it overwrites the part's first audio entry and its captions.
 * The node leaves through trueExit when a clip was produced and through falseExit otherwise, and
 * only after the awaited request has finished.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Audio;
using Mibeza.Utility;
using UnityEngine;
using XNode;

[NodeTint("#378525"), CreateNodeMenu("Audio/Generate Audio")]
public class GenerateAudioNode : StepNode
{
    /// <summary>
    /// Chooses which speech backend ProduceAudio calls; each backend reads its own setup fields
    /// below.
    /// </summary>
    public enum TTSService
    {
        Azure,
        ElevenLabs
    }

    [SerializeField] private TTSService ttsService;
    /// <summary>
    /// Name of the session state that holds the text to speak, not the text itself.
    /// </summary>
    [SerializeField] private string state;
    [SerializeField] private Script script;
    /// <summary>
    /// sectionID and partID together locate the speech part in script that receives the generated
    /// audio.
    /// </summary>
    [SerializeField] private string sectionID;
    [SerializeField] private string partID;

    [SerializeField] private Mibeza.Voice.AzureTextToSpeech.AzureTTSVoice azureSpeechSetup;
    [SerializeField] private Mibeza.Voice.ElevenLabsTextToSpeechRequest requestData;
    [SerializeField] private string voiceID;

    [Output]
    public Empty trueExit;
    [Output]
    public Empty falseExit;

    public override void OnEnter()
    {
        base.OnEnter();
        ProduceAudio();
    }

    /// <summary>
    /// Runs as async void from OnEnter, so OnEnter returns at the first await; the node completes
    /// only through the OnExit call at the end of this method.
    /// </summary>
    public async void ProduceAudio()
    {
        var transcript = ScenarioManager.Instance.currentSession.GetState(state);
        var emotion = ScenarioManager.Instance.currentSession.GetState("ROLEPLAY_VOICE_EMOTION_STATE");
        var emotionalIntensity = ScenarioManager.Instance.currentSession.GetState("ROLEPLAY_VOICE_EMOTIONAL_INTENSITY_STATE");
        // Both emotion states are read on every run and written into the Azure setup, even when
        // ElevenLabs is selected.
        azureSpeechSetup.emotionalParameter =
            Singleton<TextToSpeechManager>.Instance.BuildParam(emotion, emotionalIntensity);

        var newSpeechPartAudioData = new SpeechPart.ScriptAudio();
        AudioClip clip = null;

        switch (ttsService)
        {
            case TTSService.Azure:
                //Generate the audio data, convert it and create an Audio Clip
                var rawdata = await Singleton<TextToSpeechManager>.Instance.GetTTSData(transcript, azureSpeechSetup);
                // No audio when the synthesis failed: no clip, so the node takes falseExit.
                if (rawdata == null)
                    break;

                // The returned data must start with a standard WAV header.
                clip = AudioUtility.ToAudioClip(rawdata, 0, "AzureTTS");
                break;

            case TTSService.ElevenLabs:
                // If the manager instance is null, no clip is produced and
                // the node takes falseExit.
                var elevenLabsManager = Mibeza.Voice.ElevenLabsManager.Instance;
                if (elevenLabsManager != null)
                    clip = await elevenLabsManager.GetElevenLabsAsync(transcript, requestData, voiceID);
                break;
        }

        if (clip != null)
        {
            //Set the audio clip on the appropriate part of the script
            newSpeechPartAudioData.clip = clip;
            newSpeechPartAudioData.languageCode = AppSettings.CurrentLanguageCode;
            SpeechPart speechPart = script.GetSectionUsingID(sectionID).GetByID(partID);
            if (speechPart.scriptAudio == null)
            {
                speechPart.scriptAudio = new List<SpeechPart.ScriptAudio>();
            }

            // Only the first audio entry is kept current: an empty list gets one entry, otherwise
            // entry 0 is replaced, so repeated runs do not grow the list.
            if (speechPart.scriptAudio.Count == 0)
                speechPart.scriptAudio.Add(newSpeechPartAudioData);
            else
                speechPart.scriptAudio[0] = newSpeechPartAudioData;
            // Any existing captions are replaced by a single caption that carries the whole
            // transcript at time 0.
            speechPart.captions = new List<SpeechPart.Caption>() { new(transcript, timing: 0) };
        }

        OnExit(clip != null ? "trueExit" : "falseExit");
    }
}
