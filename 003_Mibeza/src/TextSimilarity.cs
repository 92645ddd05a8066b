/*
 * Debug component that runs once at Start. It logs the word-level Damerau-Levenshtein distance
 * from the reference sentence to each entry in options, for comparing near-matches, misspellings
 * and unrelated questions.
 */
using Mibeza.Utility;
using UnityEngine;

public class TextSimilarity : MonoBehaviour
{
    public string reference = "Do you feel able to tell me more about what happened?";

    public string[] options = new[]
    {
        "Do you feel able to tell me more about what happened?",
        "Doo yuo feal able to tel me more aboot hwat happened",
        "Want to tell me more about what happened?",
        "Tell me more about what happened",
        "Are you able to tell me more about this?",
        "Why did that happen?",
        "Do you feel able to tell me why that happened?",
        "Tell me why you think that happened",
        "Why do you think he did that?",
        "How old are you?",
        "Moreover it's subclassing PelnetroVRButton so we get the audio clip aumatically"
    };
    private void Start()
    {
        foreach( var option in options )
        {
            // Both strings are lowercased and split on whitespace, so case is ignored but
            // punctuation stays attached to words. For example, "happened?" and "happened" count
            // as different words.
            Debug.Log( $"{option}: {TextUtils.DamerauLevenshteinDistance(reference.ToLower().Split(), option.ToLower().Split(), 10)}" );
        }
    }
}
