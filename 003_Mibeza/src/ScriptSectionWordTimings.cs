/*
 * ScriptableObject asset holding word timings per section and speech part, used to map a playback
 * time in one speech part to the matching point in another. Entries are keyed by the pair of
 * section ID and speech part ID, and lookups take the first match in list order. The mapping pairs
 * words by index across the two entries, so it only makes sense when both processedWords lists
 * line up word for word.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ScriptSectionWordTimings", menuName = "Mibeza/ScriptSectionWordTimings", order = 5)]
public class ScriptSectionWordTimings : ScriptableObject
{
    public List<ScriptSectionTimingsData> sectionsWordTimings;

    /// <summary>
    /// Finds the first word in the previous entry whose timing is at or after playTime, then
    /// returns the timing of the following word in both entries. For example, with previous timings
    /// [0.5, 1.2, 2.0], next timings [0.4, 1.0, 1.9] and playTime 0.8, i=1 matches and the result
    /// is (2.0, 1.9). With playTime 1.5, the search reaches the last index and returns (-1, -1). A
    /// result of (0, 0) means missing or identical entries or an empty word list, and (-1, -1)
    /// means there is no following word.
    /// </summary>
    public (float previousTiming,float nextTiming) GetMappedSpeechPartTimingTuple(string previousSectionID, string nextSectionID, string previousSpeechPartID, string nextSpeechPartID, float playTime)
    {
        var prevIndex = sectionsWordTimings.FindIndex(p => p.sectionID == previousSectionID && p.speechPartID == previousSpeechPartID);
        var nextIndex = sectionsWordTimings.FindIndex(n => n.sectionID == nextSectionID && n.speechPartID == nextSpeechPartID);

        // Equal indices, or either pair not being found, yield (0, 0) with no mapping.
        if (prevIndex == nextIndex || prevIndex < 0 || nextIndex < 0)
        {
            return (0, 0);
        }

        // Both pairs exist from here on.
        for (int i = 0; i < sectionsWordTimings[prevIndex].processedWords.Count; i++)
        {
            var prevWord = sectionsWordTimings[prevIndex].processedWords[i];

            // The last word is never compared: reaching it ends the search, since it has no
            // following word to return.
            if (i == sectionsWordTimings[prevIndex].processedWords.Count - 1)
                return (-1, -1);

            if (playTime <= prevWord.timing)
            {
                // The same index i + 1 is read from the next entry; when it has no word there,
                // there is nothing to map to.
                if (i + 1 >= sectionsWordTimings[nextIndex].processedWords.Count)
                    return (-1, -1);
                return (sectionsWordTimings[prevIndex].processedWords[i + 1].timing, sectionsWordTimings[nextIndex].processedWords[i + 1].timing);
            }
        }

        return (0, 0);
    }



    /// <summary>
    /// Returns null when no entry has both IDs.
    /// </summary>
    public ScriptSectionTimingsData GetScriptSectionTimingsDataByID(string sectionID, string speechPartID)
    {
        return sectionsWordTimings.Find(p => p.sectionID == sectionID && p.speechPartID == speechPartID);
    }
}

[Serializable]
public class ScriptSectionTimingsData
{
    public AudioClip audioClip;
    public string sectionID;
    public string speechPartID;
    
    [Tooltip("Use this list for visual comparison of the original script to the processed audio results. Only contains words of defined length in the ScriptSectionWordTimingsEditor")]
    public List<OriginalWord> originalWords;

    
    [Serializable]
    public class OriginalWord
    {
        [ReadOnly]
        public int indexInTranscript;
        [ReadOnly]
        public string word;

        public OriginalWord(int indexInTranscript, string word)
        {
            this.indexInTranscript = indexInTranscript;
            this.word = word;
        }
    }

    /// <summary>
    /// Word and timing pairs, which the mapping reads by position.
    /// </summary>
    public List<Word> processedWords;

    [Serializable]
    public class Word
    {
        public string word;
        public float timing;
        public Word(string word = "", float timing = 0)
        {
            this.word = word;
            this.timing = timing;
        }
    }

    /// <summary>
    /// Starts with an empty processedWords list. The IDs and originalWords are left for the caller
    /// to fill.
    /// </summary>
    public ScriptSectionTimingsData(AudioClip audioClip)
    {
        this.audioClip = audioClip;
        processedWords = new List<Word>();
    }
}
