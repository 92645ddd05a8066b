/*
 * Picks the localised phrase set that best matches each recorded answer, raises its cumulative
 * score, marks it with a flag state and plays a matching TV animation. Phrases from the speech
 * recognizer are appended to a transcript until the parent RecordingSequence signals the end of a
 * recording. When voiceAlternativeInput is on, the latest typed entry is used instead. Scores load
 * from session state in Start, and the session is saved in OnDestroy.
 */
using Mibeza;
using Mibeza.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class SAGE_M2_PhrasesAnalysisAddon : MonoBehaviour
{
    [SerializeField] private string localisationID;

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
        /// <summary>
        /// Set true only on the winning set in AnalyseOnRecordingFinished.
        /// </summary>
        public bool flag;
        public string phraseBucket;
        public int matchedPhrasesCount;

        public PhrasesSetInfo(string setID, int score, bool flag, string phraseBucket)
        {
            this.ID = setID;
            this.score = score;
            this.flag = flag;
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
        foreach (string foundPath in Localisation.GetPartialKeyMatches(localisationID))
        {
            string setID = Path.GetFileName(foundPath);
            string stateValue = Singleton<ScenarioManager>.Instance.currentSession.GetState(setID);
            // The flag always starts false and is never read back from state, so only the current
            // winner's flag gets written. A state that is not a whole number, including an unset
            // state, starts the score at 0.
            phrasesSet.Add(new PhrasesSetInfo(setID, int.TryParse(stateValue, out var score) ? score : 0, false, Localisation.GetText(foundPath)));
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
        // Live phrases are ignored under alternative input; the typed entry is read at analysis
        // time instead.
        if (isVoiceAlternativeInputIsOn)
            return;
        transcript += spokenPhrase + " ";//Adding
    }

    private void AnalyseOnRecordingFinished()
    {
        if (isVoiceAlternativeInputIsOn)
        {
            transcript = RecordingSequence.GetTheMostRecentEntryInTranscript();
        }
        for (int i = 0; i < phrasesSet.Count; i++)
        {
            phrasesSet[i].matchedPhrasesCount = TextUtils.GetKeywordMatchesOrAlternatives(transcript, phrasesSet[i].phraseBucket).Count();
        }
        // Counts are already stored per set, so the transcript can be emptied before the winner is
        // chosen.
        transcript = "";
        // Ties, including no matches anywhere, go to the first set in list order; First throws
        // when no keys were found.
        PhrasesSetInfo winSetInfo = phrasesSet.OrderByDescending(item => item.matchedPhrasesCount).First();
        winSetInfo.score++;
        winSetInfo.flag = true;
        Singleton<ScenarioManager>.Instance.currentSession.SetState(winSetInfo.ID, winSetInfo.score.ToString());
        // Written under "<ID>_flag" using bool.ToString(), so the stored value is "True"; the
        // losing sets get no flag state from this call.
        Singleton<ScenarioManager>.Instance.currentSession.SetState(winSetInfo.ID + "_flag", winSetInfo.flag.ToString());
        // E.g. a set "calm" at score 1 goes to 2 and plays "calm_2".
        AnimateFiller($"{winSetInfo.ID}_{winSetInfo.score}");
    }

    private void AnimateFiller(string animationID)
    {
        // Cached after the first lookup; with no TVAnimationMaster in the scene the animation is
        // skipped.
        if (!tvAnimationMaster)
        {
            tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
        }
        if (tvAnimationMaster)
            tvAnimationMaster.StartAnimation(animationID);
    }
}
