/*
 * Scores a spoken or typed answer against localised phrase sets, records the result in session
 * state and can trigger a TV animation. Start loads every set under localisationID with its saved
 * score, then hooks the recording-finished event and the speech recognizer's phrase event.
 * Recognised phrases build up a transcript until the recording ends. AnalyseOnRecordingFinished
 * then counts each set's matches, picks a winner, writes state and clears the transcript.
 * OnDestroy unhooks both events and saves the session.
 */
using Mibeza;
using Mibeza.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class MostPhrasesAnalysisAddon : MonoBehaviour
{
    [SerializeField] private string localisationID;
    [Tooltip("If the user says any word from this bucket - it will win")]
    [SerializeField] private string defaultID;
    [SerializeField] private bool animateTv = true;
    /// <summary>
    /// When true, only the winning set's cumulative score goes up by one; when false, every set's
    /// state is overwritten with this recording's match count.
    /// </summary>
    [SerializeField] private bool binaryOutput = true;

    /// <summary>
    /// Phrases gathered since the last analysis; emptied after each one.
    /// </summary>
    private string transcript = "";
    private Mibeza.UI.TVAnimationMaster tvAnimationMaster;
    private AzureSpeechRecognitionManager speechRecognitionManager;
    private RecordingSequence recordingSequence;
    private List<PhrasesSetInfo> phrasesSet;
    private bool isVoiceAlternativeInputIsOn;

    private class PhrasesSetInfo
    {
        public string ID;
        public int score;
        public string phraseBucket;
        public int matchedPhrasesCount;

        public PhrasesSetInfo(string setID, int score, string phraseBucket)
        {
            this.ID = setID;
            this.score = score;
            this.phraseBucket = phraseBucket;
            this.matchedPhrasesCount = 0;
        }
    }

    void Start()
    {
        isVoiceAlternativeInputIsOn = ConfigManager.GetBool("voiceAlternativeInput", false);
        GetCategories();
        recordingSequence = GetComponentInParent<RecordingSequence>();
        recordingSequence.OnRecordingFinished += AnalyseOnRecordingFinished;
        speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
        if (speechRecognitionManager != null)
            speechRecognitionManager.PhraseProcessedEvent.AddListener(ReceivePhrase);
    }

    private void GetCategories()
    {
        phrasesSet = new List<PhrasesSetInfo>();
        // Each set's ID is the last segment of its localisation path; a current session state
        // that is not a whole number, including an unset state, starts the score at 0.
        foreach (string foundPath in Localisation.GetPartialKeyMatches(localisationID))
        {
            string setID = Path.GetFileName(foundPath);
            string stateValue = Singleton<ScenarioManager>.Instance.currentSession.GetState(setID);
            phrasesSet.Add(new PhrasesSetInfo(setID, int.TryParse(stateValue, out var score) ? score : 0, Localisation.GetText(foundPath)));
        }
    }

    private void OnDestroy()
    {
        recordingSequence.OnRecordingFinished -= AnalyseOnRecordingFinished;
        if (speechRecognitionManager != null)
            speechRecognitionManager.PhraseProcessedEvent.RemoveListener(ReceivePhrase);
        Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
    }

    private void ReceivePhrase(string spokenPhrase)
    {
        // With alternative input the transcript is read from RecordingSequence at analysis time,
        // so live recognizer phrases are ignored.
        if (isVoiceAlternativeInputIsOn)
            return;
        // The trailing space keeps the last word of one phrase apart from the first word of the
        // next.
        transcript += spokenPhrase + " "; //Adding
    }

    private void AnalyseOnRecordingFinished()
    {
        bool tooMany = false;
        if (isVoiceAlternativeInputIsOn)
        {
            transcript = RecordingSequence.GetTheMostRecentEntryInTranscript();
        }
        for (int i = 0; i < phrasesSet.Count; i++)
        {
            phrasesSet[i].matchedPhrasesCount = TextUtils.GetKeywordMatchesOrAlternatives(transcript, phrasesSet[i].phraseBucket).Count();
            // The default set wins as soon as it has any match, whatever the other sets would
            // score, and the remaining sets are not examined. E.g. default "calm" at score 2 with
            // one match saves "3" and plays "calm_3".
            if (phrasesSet[i].ID == defaultID && phrasesSet[i].matchedPhrasesCount > 0)
            {
                string prevScore = Singleton<ScenarioManager>.Instance.currentSession.GetState(defaultID);
                phrasesSet[i].score++;
                Singleton<ScenarioManager>.Instance.currentSession.SetState(defaultID, phrasesSet[i].score.ToString());
                AnimateFiller($"{defaultID}_{phrasesSet[i].score}");
                transcript = "";
                return;
            }
        }
        // OrderByDescending is stable, so on a tie the earlier set in the list wins, even when no
        // set matched at all. First throws if no localisation keys were found.
        PhrasesSetInfo winSetInfo = phrasesSet.OrderByDescending(item => item.matchedPhrasesCount).First();
        if (binaryOutput)
        {
            winSetInfo.score++;
            Singleton<ScenarioManager>.Instance.currentSession.SetState(winSetInfo.ID, winSetInfo.score.ToString());
        }
        else
        {
            // These states hold this recording's counts, not running totals. The winner's
            // in-memory score stays as loaded, so the animation below uses that unchanged score.
            for (int i = 0; i < phrasesSet.Count; i++)
            {
                phrasesSet[i].matchedPhrasesCount = TextUtils.GetKeywordMatchesOrAlternatives(transcript, phrasesSet[i].phraseBucket).Count();
                Singleton<ScenarioManager>.Instance.currentSession.SetState(phrasesSet[i].ID,
                                                                phrasesSet[i].matchedPhrasesCount.ToString());
            }
        }
        transcript = "";
        if (!tooMany)
            AnimateFiller($"{winSetInfo.ID}_{winSetInfo.score}");
    }

    private void AnimateFiller(string animationID)
    {
        if (!animateTv)
            return;
        // The animation master is looked up once and cached; if the scene has none, the animation
        // is skipped.
        if (!tvAnimationMaster)
        {
            tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
        }
        if (tvAnimationMaster)
            tvAnimationMaster.StartAnimation(animationID);
    }
}
