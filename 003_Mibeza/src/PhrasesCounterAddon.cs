/*
 * Tallies which localised phrase set best matches each recorded answer and keeps a running count
 * per set in session state, with no animation. Live speech phrases build up a transcript until
 * RecordingSequence reports the end of a recording; with voiceAlternativeInput on, the latest
 * typed entry is read instead. At that point each set's matches are counted and the top set's
 * score goes up by one. Scores start from the saved state, so counts carry over between instances
 * within a session.
 */
using Mibeza;
using Mibeza.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PhrasesCounterAddon : MonoBehaviour
{
    [SerializeField] private string localisationID;

    private string transcript = "";
    private AzureSpeechRecognitionManager speechRecognitionManager;
    private RecordingSequence recordingSequence;
    /// <summary>
    /// Built in Start from every localisation key under localisationID; its order decides ties.
    /// </summary>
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
        foreach (string foundPath in Localisation.GetPartialKeyMatches(localisationID))
        {
            string setID = Path.GetFileName(foundPath);
            string stateValue = Singleton<ScenarioManager>.Instance.currentSession.GetState(setID);
            // A session state that is not a whole number, including an unset state, starts the
            // score at 0.
            phrasesSet.Add(new PhrasesSetInfo(setID, int.TryParse(stateValue, out var score) ? score : 0, Localisation.GetText(foundPath)));
        }
    }

    private void OnDestroy()
    {
        recordingSequence.OnRecordingFinished -= AnalyseOnRecordingFinished;
        if (speechRecognitionManager != null) 
            speechRecognitionManager.PhraseProcessedEvent.RemoveListener(ReceivePhrase);
        // Persists the in-memory session state written by SetState.
        Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
    }

    private void ReceivePhrase(string spokenPhrase)
    {
        // Typed input replaces the transcript at analysis time, so live phrases are dropped.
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
        // Clearing here keeps each recording's analysis independent of earlier ones.
        transcript = "";
        // Ties, including zero matches everywhere, go to the first set in list order; an empty
        // list makes First throw.
        PhrasesSetInfo winSetInfo = phrasesSet.OrderByDescending(item => item.matchedPhrasesCount).First();
        winSetInfo.score++;
        Singleton<ScenarioManager>.Instance.currentSession.SetState(winSetInfo.ID, winSetInfo.score.ToString());
    }
}
