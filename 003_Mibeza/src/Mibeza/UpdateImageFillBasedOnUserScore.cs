/*
 * Shows a conversation's running score as one animated fill. Each answer's score is added to a
 * total and saved to the session under the conversation ID followed by _score. The total is
 * remapped from min..max to 0..1 and tweened into an animator float, with a particle effect moved
 * to the fill edge and played when the tween finishes. conversationSequence must be assigned
 * before Start.
 */
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Mibeza
{
    public class UpdateImageFillBasedOnUserScore : ConversationAddon
    {
        [Header("Animator references")]
        [SerializeField] private string tvAnimatorID;
        [SerializeField] private string animationTriggerID;
        [Header("Conversation score values")]
        [SerializeField] private float min;
        [SerializeField] private float max;
        const float minFillValue = 0;
        const float maxFillValue = 1f;
        private TVAnimationMaster[] tvAnimationMasters;
        private UnityEngine.Animator animator;
        private UnityEngine.ParticleSystem particleSystem;
        private UnityEngine.RectTransform particleSystemRectTransform;
        private float particleParentWidth;
        private int score;
        private float currentValue;
        private string saveStateKey;

        /// <summary>
        /// Subscribes before any answer arrives. Because currentValue already equals 0, the
        /// AnimateFiller(0) call only looks up the animator.
        /// </summary>
        private void Start()
        {
            conversationSequence.onAnswerGiven += ReceiveConversationAnswer;
            saveStateKey = conversationSequence.conversation.ID + "_score";
            score = 0;
            currentValue = 0;
            AnimateFiller(0);
        }
        private void OnDestroy()
        {
            conversationSequence.onAnswerGiven -= ReceiveConversationAnswer;
        }
        private void ReceiveConversationAnswer(string userAnswerCategory, string questionId,bool answeredCorrectly)
        {
            int answerIndex = conversationSequence.conversation.GetPartByID(questionId).GetAnswerIndexByCategory(userAnswerCategory);
            score += conversationSequence.conversation.GetPartByID(questionId).answers[answerIndex].score;

            // The state is saved after every answer, not just the last.
            ScenarioManager.Instance.currentSession.SetState(saveStateKey, score.ToString());

            // Example with min 0 and max 10: a total of 7 gives a fill of 0.7.
            float newValue = math.remap(min, max, minFillValue, maxFillValue, score);
            AnimateFiller(newValue, 0.5f);
        }

        /// <summary>
        /// The animator and particle data are looked up once and cached. The particles are placed
        /// at width × fill, e.g. 200 × 0.7 = 140, and the stored value tweens to the new fill over
        /// duration with OutQuint, updating the animator at each step.
        /// </summary>
        private void AnimateFiller(float newValue, float duration=0)
        {
            if(animator == null)
            {
                animator = FindAnimator(tvAnimatorID);
            }

            if (currentValue != newValue)
            {
                if (particleSystem == null)
                {
                    GetParticleSystemData();
                }
                particleSystemRectTransform.anchoredPosition = new Vector2(particleParentWidth * newValue, 0);
                DOTween.To(() => { return currentValue; },
                            x => { animator.SetFloat(animationTriggerID, currentValue = x); },
                            newValue, duration)
                    .SetEase(Ease.OutQuint)
                    .OnComplete(() => { particleSystem?.Play(); });
            }
        }
        /// <summary>
        /// Requires the animator to have been found and to have a particle system somewhere beneath
        /// it.
        /// </summary>
        private void GetParticleSystemData()
        {
            particleSystem = animator.gameObject.GetComponentInChildren<UnityEngine.ParticleSystem>(true);
            particleSystemRectTransform = particleSystem.GetComponent<RectTransform>();
            particleParentWidth = animator.GetComponent<RectTransform>().sizeDelta.x;
        }
        /// <summary>
        /// Caches all TVAnimationMaster objects on first use and returns the first animator whose
        /// id matches exactly, or null if none match.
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
