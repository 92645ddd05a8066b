/*
 * Drives a set of animated score bars, one per answer category, from a conversation's answers.
 * Each answer's score is added to the bar chosen by its category letter and remapped from the
 * min..max score range to a 0..1 fill. That fill is tweened into the bar's animator, and a
 * particle effect is moved to the new fill edge and played when the tween ends. After question5,
 * the first three totals are saved to the session as a comma-separated state.
 */
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using System;
using Unity.Mathematics;

namespace Mibeza
{
    public class UpdateBarsBasedOnCategory : ConversationAddon
    {
        /// <summary>
        /// Score range mapped onto the 0..1 fill; math.remap does not clamp, so totals outside the
        /// range give fills below 0 or above 1.
        /// </summary>
        [field : UnityEngine.SerializeField] public float min { get; private set; } 
        [field : UnityEngine.SerializeField] public float max { get; private set; } = 5;

        [UnityEngine.Header("Animator references")]
        [UnityEngine.SerializeField] private string tvAnimatorID = "FillLevel";

        [UnityEngine.SerializeField] private string animationTriggerID = "FillLevel";
        /// <summary>
        /// Sizes scores and currentValues in Start. Categories map to indices 0..3, so a D answer
        /// needs at least four bars.
        /// </summary>
        public int barsCount = 3;

        [UnityEngine.SerializeField] private string saveStateKey = "AAP_0_Conversation_Results";
        public const float minFillValue = 0;
        public const float maxFillValue = 1f;
        private TVAnimationMaster[] tvAnimationMasters;
        private UnityEngine.ParticleSystem particleSystem;
        private UnityEngine.RectTransform particleSystemRectTransform;
        private float particleParentWidth;
        private int[] scores;
        private float[] currentValues;

        /// <summary>
        /// Enables the Image on each direct child of the animator registered under the id
        /// ShowImages, and does nothing if no such animator is found.
        /// </summary>
        public void ShowImages()
        {
            //Show all images inside of a gameobject std only one set of repeating images
            if(FindAnimator("ShowImages")?.gameObject is UnityEngine.GameObject imageHolder && imageHolder)
            {
                for (int i = 0; i < imageHolder.transform.childCount; i++)
                {
                    imageHolder.transform.GetChild(i).GetComponent<UnityEngine.UI.Image>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Zeroes the per-bar totals and subscribes to answers only if a conversation sequence is
        /// assigned; OnDestroy removes the same handler.
        /// </summary>
        private void Start()
        {
            scores = new int[barsCount];
            currentValues = new float[barsCount];
            for (int i = 0; i < barsCount; i++)
            {
                scores[i] = 0;
                currentValues[i] = 0;
            }
            if (conversationSequence != null)
            {
                conversationSequence.onAnswerGiven += ReceiveConversationAnswer;
            }
        }
        private void OnDestroy()
        {
            if (conversationSequence != null)
            {
                conversationSequence.onAnswerGiven -= ReceiveConversationAnswer;
            }
        }
        private void ReceiveConversationAnswer(string userAnswerCategory, string questionId,bool answeredCorrectly)
        {
            // Categories other than A to D leave index at 0, so their scores go to the first bar.
            int index = 0;
            switch(userAnswerCategory)
            {
                case "A":
                    index = 0; break;
                case "B":
                    index = 1; break;
                case "C":
                    index = 2; break;
                case "D":
                    index = 3; break;
            }
            // Looks up the chosen answer within the question to get its score.
            int answerIndex = conversationSequence.conversation.GetPartByID(questionId).GetAnswerIndexByCategory(userAnswerCategory);
            scores[index] += conversationSequence.conversation.GetPartByID(questionId).answers[answerIndex].score;

            // Example with min 0 and max 5: a total of 2 remaps to a fill of 0.4.
            float newValue = math.remap(min, max, minFillValue, maxFillValue, scores[index]);
            AnimateFiller(index, userAnswerCategory, newValue, 0.5f);

            // Only the first three totals are saved, joined by commas, e.g. 2,0,3.
            if(questionId == "question5")
            {
                ScenarioManager.Instance.currentSession.SetState(saveStateKey, scores[0].ToString()+","+scores[1].ToString()+","+scores[2].ToString());
            }
        }

        /// <summary>
        /// Finds the bar's animator and its particle data and returns if the fill is unchanged.
        /// Otherwise it moves the particles to width × fill along the bar and tweens the stored
        /// value to newValue with OutQuint easing. Each step is written into the animator's float
        /// parameter, and the particles play when the tween ends. Example: a width of 300 and a
        /// fill of 0.4 put the particles at x 120.
        /// </summary>
        public void AnimateFiller(int scoreIndex,string category, float newValue, float duration = 0)
        {
            var animator = FindAnimator(tvAnimatorID + category);
            GetParticleSystemData(animator);

            if(newValue == currentValues[scoreIndex])
            {
                return;
            }

            if (particleSystem != null)
            { 
                particleSystemRectTransform.anchoredPosition = new UnityEngine.Vector2(particleParentWidth * newValue, 0);
            }
            // The setter also updates currentValues, so a later call starts its tween from
            // wherever this one reached.
            DOTween.To(() => { return currentValues[scoreIndex]; },
                        x => { animator.SetFloat(animationTriggerID, currentValues[scoreIndex] = x); },
                        newValue, duration)
                .SetEase(Ease.OutQuint)
                .OnComplete(() => { particleSystem?.Play(); });
        }
        /// <summary>
        /// Looks up the particle system under the given bar's animator; a bar without one leaves
        /// particleSystem null.
        /// </summary>
        private void GetParticleSystemData(UnityEngine.Animator animator)
        {
            particleSystem = animator.gameObject.GetComponentInChildren<UnityEngine.ParticleSystem>(true);
            particleSystemRectTransform = particleSystem?.GetComponent<UnityEngine.RectTransform>();
            particleParentWidth = animator.GetComponent<UnityEngine.RectTransform>().sizeDelta.x;
        }
        /// <summary>
        /// Caches all TVAnimationMaster objects on first use and returns the first entry whose id
        /// matches exactly, searching masters, then their animators, then the data in order. It
        /// returns null if nothing matches, and objects created after the first call are not
        /// searched.
        /// </summary>
        private UnityEngine.Animator FindAnimator(string id)
        {
            if (tvAnimationMasters == null)
            {
                tvAnimationMasters = UnityEngine.Object.FindObjectsOfType<TVAnimationMaster>();
            }
            foreach (TVAnimationMaster tvAniMaster in tvAnimationMasters)
            {
                foreach (var tvAnimator in tvAniMaster.tvAnimators)
                {
                    for (int i = 0; i < tvAnimator.animationData.Count; i++)
                    {
                        if (tvAnimator.animationData[i].id == id)
                        {
                            return tvAnimator.animationData[i].animator;
                        }
                    }
                }
            }
            return null;
        }
    }
}
