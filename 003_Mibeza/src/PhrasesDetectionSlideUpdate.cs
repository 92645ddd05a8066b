/*
 * Drives per-set filler animations live as the user speaks. Every recognised phrase is checked
 * against each localised phrase set, and each match adds one to that set's score and tweens its
 * animator towards the new fill level. Scores are read from and written back to session state. The
 * animator for each set is looked up once in the TV animation master under animationID_setID.
 * Unlike the recording-based addons, nothing waits for a recording to finish.
 */
using Mibeza;
using Mibeza.Utility;
using DG.Tweening;
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEngine;

public class PhrasesDetectionSlideUpdate : MonoBehaviour
{
    [SerializeField] private string localisationID;

    [SerializeField] private string animationID;
    /// <summary>
    /// A score of minWords maps to a fill of 0 and maxWords to a fill of 1.
    /// </summary>
    [SerializeField][Header("Range for the words count.")]
    private float minWords;
    [SerializeField] private float maxWords;

    private const float minFillValue = 0f;
    private const float maxFillValue = 1f;
    private Mibeza.UI.TVAnimationMaster tvAnimationMaster;
    private AzureSpeechRecognitionManager speechRecognitionManager;
    private List<PhrasesSetInfo> phrasesSet;

    private class PhrasesSetInfo
    {
        public string ID;
        public int score;
        public string phraseBucket;
        public Animator animator;

        public PhrasesSetInfo(string setID, int setScore, string phraseBucket, Animator animator)
        {
            this.ID = setID;
            this.score = setScore;
            this.phraseBucket = phraseBucket;
            this.animator = animator;
        }
    }

    void Start()
    {
        GetCategories();
        speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
        if (speechRecognitionManager != null)
            speechRecognitionManager.PhraseProcessedEvent.AddListener(ProcessTranscript);
    }

    private void GetCategories()
    {
        phrasesSet = new List<PhrasesSetInfo>();
        foreach (string foundPath in Localisation.GetPartialKeyMatches(localisationID))
        {
            string setID = Path.GetFileName(foundPath);
            string stateValue = Singleton<ScenarioManager>.Instance.currentSession.GetState(setID);
            Animator animator = FindAnimator(animationID + "_" + setID);
            // int.Parse requires each set's state to already hold a whole number; an unset or
            // non-numeric state throws here.
            phrasesSet.Add(new PhrasesSetInfo(setID, int.Parse(stateValue), Localisation.GetText(foundPath), animator));
        }
    }

    private void OnDestroy()
    {
        if (speechRecognitionManager != null)
            speechRecognitionManager.PhraseProcessedEvent.RemoveListener(ProcessTranscript);
        Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
    }

    private void ProcessTranscript(string transcript)
    {
        for (int i = 0; i < phrasesSet.Count; i++)
        {
            // Each match, including repeats of the same phrase, advances the score by one and
            // starts its own tween.
            foreach (string match in TextUtils.GetKeywordMatchesOrAlternatives(transcript, phrasesSet[i].phraseBucket))
            {
                // math.remap does not clamp: with minWords 0 and maxWords 10, going from score 3
                // to 4 tweens 0.3 to 0.4, and a score of 12 gives 1.2.
                float currentFillValue = math.remap(minWords, maxWords, minFillValue, maxFillValue, phrasesSet[i].score);
                phrasesSet[i].score++;
                float newFillValue = math.remap(minWords, maxWords, minFillValue, maxFillValue, phrasesSet[i].score);
                AnimateFiller(currentFillValue, newFillValue, phrasesSet[i].animator);
            }
            // Every set's state is written after each phrase, even when that set had no matches.
            Singleton<ScenarioManager>.Instance.currentSession.SetState(phrasesSet[i].ID, phrasesSet[i].score.ToString());
        }
    }

    private void AnimateFiller(float currentValue, float newValue, Animator animator)
    {
        // Tweens the animator float named animationID over 0.5 s; the setter also updates the
        // captured currentValue so the getter follows the tween.
        DOTween.To(() => currentValue, x => animator.SetFloat(animationID, currentValue = x), newValue, 0.5f).SetEase(Ease.InOutQuart);
    }

    private Animator FindAnimator(string id)
    {
        if (!tvAnimationMaster)
        {
            tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
        }
        // Expects a TVAnimationMaster in the scene. The first animation entry whose id matches is
        // used, and null comes back when none does.
        for (int i = 0; i < tvAnimationMaster.tvAnimators.Count; i++)
        {
            Mibeza.UI.TVAnimator tvAnimator = tvAnimationMaster.tvAnimators[i];
            for (int j = 0; j < tvAnimator.animationData.Count; j++)
            {
                if (tvAnimator.animationData[j].id == id)
                {
                    return tvAnimator.animationData[j].animator;
                }
            }
        }
        return null;
    }
}
