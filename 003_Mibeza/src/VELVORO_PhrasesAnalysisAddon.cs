using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using UnityEngine;

/// <summary>
/// Scores spoken phrase buckets after each recording. It picks the bucket whose phrases best match
/// the transcript, increments its saved score, and can play a matching TV animation.
/// </summary>
public class VELVORO_PhrasesAnalysisAddon : MonoBehaviour
{
    [SerializeField] bool shouldAnimate = true;

    [SerializeField] string localisationID;

    private Mibeza.UI.TVAnimationMaster tvAnimationMaster;

    AzureSpeechRecognitionManager speechRecognitionManager;
    

    Mibeza.RecordingSequence recordingSequence;

    /// <summary>
    /// One bucket of phrases loaded from localisation, with its running score and whether it has
    /// ever been chosen.
    /// </summary>
    private class PhrasesSetInfo
    {
        public string ID;
        public int score;
        public bool flag;

        public string phraseBucket;

        public int matchedPhrasesCount;

        public PhrasesSetInfo(string setID, int score, bool flag, string phraseBucket)
        {
            ID = setID;
            this.score = score;
            this.flag = flag;
            this.phraseBucket = phraseBucket;
            matchedPhrasesCount = 0;
        }
    }

    List<PhrasesSetInfo> phrasesSet;

    bool isVoiceAlternativeInputIsOn = false;

    string transcript = "";

    private void Start()
    {
        // With voice alternative input on, live phrases are ignored and the transcript is read
        // from the recording sequence instead.
        isVoiceAlternativeInputIsOn = Mibeza.ConfigManager.GetBool("voiceAlternativeInput", false);

        GetCategories();

        //Get current rec seq and subscribe to event for analysis to happen after every recording.
        recordingSequence = GetComponentInParent<Mibeza.RecordingSequence>();
        // Requires a RecordingSequence on this object or one of its parents. Without one this line
        // throws.
        recordingSequence.OnRecordingFinished += AnalyseOnRecordingFinished;

        speechRecognitionManager = Mibeza.Utility.Singleton<AzureSpeechRecognitionManager>.Instance;
        // The speech manager may be absent, hence the null-conditional. In that case only the
        // voice alternative path supplies text.
        speechRecognitionManager?.PhraseProcessedEvent.AddListener(ReceivePhrase);
    }

    void GetCategories()
    {
        phrasesSet = new List<PhrasesSetInfo>();

        // Each key that partially matches localisationID becomes one bucket. The file-name part of
        // the key is the state ID.
        var keys = Mibeza.Localisation.GetPartialKeyMatches(localisationID);

        foreach (var key in keys)
        {
            var keyFileName = System.IO.Path.GetFileName(key);

            var savedScore = Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.currentSession.GetState(keyFileName);
            
            // A saved state that is not a whole number, including an unset state, starts the
            // score at 0.
            phrasesSet.Add(new PhrasesSetInfo(keyFileName, int.TryParse(savedScore, out var parsedScore) ? parsedScore : 0, false, Mibeza.Localisation.GetText(key, true)));
        }
    }

    private void OnDestroy()
    {
        recordingSequence.OnRecordingFinished -= AnalyseOnRecordingFinished;

        speechRecognitionManager?.PhraseProcessedEvent.RemoveListener(ReceivePhrase);

        // Saves the session when this component goes away, so bucket scores and flags persist.
        Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
    }

    void ReceivePhrase(string spokenPhrase)
    {
        if(isVoiceAlternativeInputIsOn)
            return;

        // The transcript grows here and is cleared after each analysis, so every analysis sees
        // only the phrases from the latest recording.
        transcript += spokenPhrase + " ";
    }

    //Analyse on recording finish instead of every phrase
    void AnalyseOnRecordingFinished()
    {
        // Only the most recent entry is used here, so this path analyses the latest recording
        // alone.
        if (isVoiceAlternativeInputIsOn) { transcript = Mibeza.RecordingSequence.GetTheMostRecentEntryInTranscript(); }

        for (int i = 0; i < phrasesSet.Count; i++)
        {
            // The match count is recomputed for every bucket on every recording, so earlier counts
            // never carry over.
            phrasesSet[i].matchedPhrasesCount =
                Mibeza.Utility.TextUtils.GetKeywordMatchesOrAlternatives(transcript, phrasesSet[i].phraseBucket).Count();
        }

        transcript = "";

        //Find the bucket with the highest score. If tied, defaults to the first found.
        var phraseSet = phrasesSet.OrderByDescending(item => item.matchedPhrasesCount).First();
        phraseSet.score++;
        phraseSet.flag = true;

        //Save bucket score and flag state.
        Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.currentSession.SetState(phraseSet.ID, $"{phraseSet.score}");
        // The flag is stored under "<ID>_flag" as "True" or "False".
        Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.currentSession.SetState($"{phraseSet.ID}_flag", $"{phraseSet.flag}");

        // The animation ID is "<ID>_<score>". For example, bucket "greeting" reaching score 3
        // plays "greeting_3".
        AnimateFiller($"{phraseSet.ID}_{phraseSet.score}");
    }

    private void AnimateFiller(string animationID)
    {
        //Animate
        if(!shouldAnimate)
            return;

        if (!tvAnimationMaster)
        {
            // Looks up the animation master once and caches it. The reference stays null if none
            // exists in the scene.
            tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
        }
        if (tvAnimationMaster)
            tvAnimationMaster.StartAnimation(animationID);
    }
}
