/*
 * Holds serializable data shapes for word results, each with the word, a score, a syllable count
 * and definitions.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Mibeza
{
    public class DatamuseAPI
    {
        [Serializable]
        public class AlternativeWords
        {
            public AlternativeWordObject[] alternativeWords;
        }

        [Serializable]
        public class AlternativeWordObject
        {
            public string word;
            public int score;
            public int numSyllables;
            public string[] defs;
        }
    }
}
