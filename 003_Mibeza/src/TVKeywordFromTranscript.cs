using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Create words using the data from the transcript
/// </summary>
public class TVKeywordFromTranscript : MonoBehaviour
{
    [SerializeField, Header("Word cloud prefab options")]
    private GameObject wordCloudPrefab;
    [SerializeField]
    private Transform wordCloudParent;

    public string keywordLocalisationID;
    public string noTranscriptLocalisationID;
    public string transcriptSessionID;

    /// <summary>
    /// Builds the cloud once on Awake; later transcript changes do not update it.
    /// </summary>
    private void Awake()
    {
        //Make sure we have a saved transcript
        var transcripts = Singleton<ScenarioManager>.Instance.currentSession.GetState(transcriptSessionID);
        // No saved transcript means no words are created and no layout refresh is done.
        if (string.IsNullOrEmpty(transcripts))
        {
            return;
        }

        //Make sure we have words to cross reference with the transcripts
        var phraseBucket = Localisation.GetText(keywordLocalisationID);
        if (string.IsNullOrEmpty(phraseBucket))
        {
            return;
        }

        //Match each of the words we need to say and apply them to a word cloud
        var displayWords = TextUtils.GetKeywordMatchesOrAlternatives(transcripts, phraseBucket);

        foreach (var word in displayWords)
        {
            var wordCloudItem = Instantiate(wordCloudPrefab, wordCloudParent);
            // The prefab must have a child named "text" with a TMP_Text, or this throws.
            wordCloudItem.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = word;
        }

        RefreshGrid();
    }

    /// <summary>
    /// Refresh the UI
    /// </summary>
    private void RefreshGrid()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(wordCloudParent.GetComponent<RectTransform>());
        // Forces the canvas to update after the layout rebuild so sizes are correct this frame.
        Canvas.ForceUpdateCanvases();
    }
}
