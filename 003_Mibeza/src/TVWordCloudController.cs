/*
 * Builds a word cloud from a localised phrase list and animates each word when the speech
 * recogniser reports it was said. Set, the ISmartTextReceiver entry point, calls CreateWordCloud.
 * CreateWordCloud stores the phrase text, spawns one prefab per cleaned word and indexes each
 * prefab by its lowercase word. While the component is enabled, both recogniser events feed
 * ProcessTranscript, which matches the transcript against the stored phrase text and animates each
 * match through AnimateWord.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TVWordCloudController : MonoBehaviour, ISmartTextReceiver
{
    [SerializeField, Header("Word cloud prefab options")]
    private GameObject wordCloudPrefab;
    [SerializeField]
    private Transform wordCloudParent;

    private string phraseBucket;
    private readonly Dictionary<string, GameObject> wordCloudDictionary = new Dictionary<string, GameObject>();
    private string[] displayWords;
    private AzureSpeechRecognitionManager speechRecognitionManager;

    private void OnEnable()
    {
        speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
        // If no recogniser singleton exists, the null-conditional skips the subscription, so
        // transcripts never reach ProcessTranscript.
        speechRecognitionManager?.PhraseSaidEvent.AddListener(ProcessTranscript);

        //Phrase processed is used for checking smart text string matches
        speechRecognitionManager?.PhraseProcessedEvent.AddListener(ProcessTranscript);
    }

    private void OnDisable()
    {
        speechRecognitionManager?.PhraseSaidEvent.RemoveListener(ProcessTranscript);
        speechRecognitionManager?.PhraseProcessedEvent.RemoveListener(ProcessTranscript);
    }

    public void CreateWordCloud(string translationID)
    {
        phraseBucket = Localisation.GetText(translationID);
        displayWords = TextUtils.RemoveAlternativesAndCleanup(phraseBucket);

        foreach (var word in displayWords)
        {
            var wordCloudItem = Instantiate(wordCloudPrefab, wordCloudParent);
            wordCloudItem.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = word;

            // Keys are lowercased so that the lowercased transcript matches find them;
            // Dictionary.Add throws if two words share a lowercase form.
            wordCloudDictionary.Add(word.ToLower(), wordCloudItem);
        }

        RefreshGrid();
    }

    public void AnimateWord(string word)
    {
        // The lookup is case-sensitive against the lowercase keys, and words that are not in the
        // cloud are ignored.
        if (wordCloudDictionary.ContainsKey(word))
        {
            wordCloudDictionary[word].GetComponent<TVAnimator>().DoAnimation("Correct");
        }
    }

    private void ProcessTranscript(string transcript)
    {
        // Relies on the phraseBucket set by CreateWordCloud; this local variable shadows the
        // displayWords field.
        var displayWords = TextUtils.GetKeywordMatchesOrAlternatives(transcript, phraseBucket);

        foreach (var word in displayWords)
        {
            AnimateWord(word.ToLower());
        }
    }

    /// <summary>
    /// Refresh the UI
    /// </summary>
    private void RefreshGrid()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(wordCloudParent.GetComponent<RectTransform>());
    }

    public void Set(string localeID)
    {
        CreateWordCloud(localeID);
    }

    public string GetName()
    {
        return gameObject.name;
    }
}
